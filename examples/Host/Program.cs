// 宿主示例：用 Office 替身（stubs/Office）做 PowerPoint 那一方的事，且只做这些：
// 创建应用程序与一份演示文稿，启动 ThisAddIn，向它要功能区，读取标记（GetCustomUI）并调用 onLoad（Ribbon_Load），
// 再按命令行给出的控件 id 找到它的 onAction 回调，以 Id 为该 id 的 IRibbonControl 调用它（点击）。
// 用法：CaldaVel.Host.exe [控件id]      不给 id 时列出标记中的控件 id 与回调。
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Forms = System.Windows.Forms;

namespace CaldaVel.Host
{
    internal static class Program
    {
        /// <summary>
        /// An STA thread is needed for the WinForms message pumping in HostContext.Run and for any
        /// form the add-in opens.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // UTF-8 without a preamble, so the Chinese console output is encoded as UTF-8 and no
            // byte-order mark is written.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            var context = new HostContext();
            // Installed before the add-in starts, so any await in Startup or in a ribbon callback
            // captures this context. The continuations are then queued in HostContext instead of
            // running on thread-pool threads, and they run only when Run drains the queue.
            SynchronizationContext.SetSynchronizationContext(context);

            // PowerPoint：应用程序与一份有一张幻灯片的演示文稿（在活动窗口中）
            var application = new Application();
            // The argument is WithWindow, so the new presentation gets a window.
            Presentation presentation = application.Presentations.Add(MsoTriState.msoTrue);
            presentation.Slides.Add(1, PpSlideLayout.ppLayoutTitleOnly);

            // 像 VSTO 运行时一样启动插件：Initialize → FinishInitialization（Startup）→ 取功能区
            IEntryPoint addIn = new ThisAddIn(new Factory(), new HostServices(application));
            addIn.Initialize();
            addIn.FinishInitialization();
            // The ribbon object is requested by the interface GUID; the cast throws
            // InvalidCastException if the add-in returns some other object.
            var ribbon = (IRibbonExtensibility)addIn.RequestService(typeof(IRibbonExtensibility).GUID);

            // The argument is the ribbon id for a presentation window. The returned string must be
            // well-formed XML, or XElement.Parse throws before any callback runs.
            XElement customUI = XElement.Parse(ribbon.GetCustomUI("Microsoft.PowerPoint.Presentation"));
            // Counts every element below the root, at any depth, that has an id attribute, so tabs
            // and groups are counted along with buttons.
            Console.WriteLine("功能区标记：" + customUI.Descendants().Count(e => e.Attribute("id") != null) + " 个控件");

            try
            {
                // If the root has no onLoad attribute, the name is null, no method matches, and
                // the resulting MissingMethodException is reported here without stopping the run.
                Call(ribbon, (string)customUI.Attribute("onLoad"), new HostRibbonUI());
            }
            catch (Exception ex)
            {
                Report("onLoad", ex);
            }

            // Without an argument, only the controls in the static markup are listed, not those
            // produced by getContent menus, and the exit code is 0.
            if (args.Length == 0)
            {
                foreach (XElement e in customUI.Descendants().Where(e => e.Attribute("onAction") != null))
                {
                    Console.WriteLine((string)e.Attribute("id") + "\t" + (string)e.Attribute("onAction"));
                }
                return 0;
            }

            // 找到控件（标记中，或动态菜单 getContent 给出的内容中）并点击
            string id = args[0];
            // Exit codes: 0 after a click or a listing, 1 when no control with that id has
            // onAction, 2 when the callback throws synchronously.
            XElement control = FindControl(ribbon, customUI, id);
            if (control == null || control.Attribute("onAction") == null)
            {
                Console.WriteLine("标记中没有带 onAction 的控件：" + id);
                return 1;
            }

            string onAction = (string)control.Attribute("onAction");
            // When the control has no tag attribute, the tag is null, and the proxy's Tag then
            // returns null.
            object ribbonControl = RibbonControl(id, (string)control.Attribute("tag"));
            Console.WriteLine("点击 " + id + " → " + onAction);
            try
            {
                // Toggle buttons get the pressed state as a second argument, so Call looks for a
                // two-parameter overload; every click here reports pressed = true.
                if (control.Name.LocalName == "toggleButton")
                {
                    Call(ribbon, onAction, ribbonControl, true);
                }
                else
                {
                    Call(ribbon, onAction, ribbonControl);
                }
            }
            catch (Exception ex)
            {
                Report(onAction, ex);
                return 2;
            }

            // 让回调中的异步部分与弹出的窗体运行片刻
            context.Run(TimeSpan.FromSeconds(3));
            return 0;
        }

        /// <summary>
        /// The static markup is searched first. Dynamic menus are then asked for their content in
        /// document order, and the first element with a matching id wins.
        /// </summary>
        private static XElement FindControl(IRibbonExtensibility ribbon, XElement customUI, string id)
        {
            XElement control = customUI.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
            if (control != null)
            {
                return control;
            }
            foreach (XElement menu in customUI.Descendants().Where(e => e.Attribute("getContent") != null))
            {
                // The getContent callback receives a control whose Id is the menu's id. Its string
                // result is parsed as a separate XML fragment; an empty or null result is skipped.
                var content = Call(ribbon, (string)menu.Attribute("getContent"), RibbonControl((string)menu.Attribute("id"), (string)menu.Attribute("tag"))) as string;
                if (!string.IsNullOrEmpty(content))
                {
                    control = XElement.Parse(content).Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
                    if (control != null)
                    {
                        return control;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 按名称与参数个数调用功能区回调（Office 经 IDispatch 按名称调用）
        /// </summary>
        private static object Call(object ribbon, string name, params object[] args)
        {
            // Matches on name and parameter count only, not on parameter types, and includes
            // non-public and static methods, because Office binds callbacks by name through
            // IDispatch. When several methods qualify, the first one GetMethods returns is used.
            MethodInfo method = ribbon.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new MissingMethodException(ribbon.GetType().FullName, name);
            }
            try
            {
                // Static callbacks are invoked without a target.
                return method.Invoke(method.IsStatic ? null : ribbon, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper, so callers and Report see the callback's own
                // exception type and message.
                throw ex.InnerException;
            }
        }

        private static void Report(string where, Exception ex)
        {
            Console.WriteLine(where + " 出错：" + ex.GetType().Name + "：" + ex.Message);
        }

        /// <summary>
        /// 界面线程：回调中 await 之后的部分排队回到这里执行，出错时报告
        /// </summary>
        private sealed class HostContext : SynchronizationContext
        {
            /// <summary>
            /// A ConcurrentQueue, because Post may be called from thread-pool threads while Run
            /// dequeues on the main thread.
            /// </summary>
            private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

            /// <summary>
            /// Only Post is overridden; each posted continuation waits until Run processes it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue(() => d(state));
            }

            /// <summary>
            /// Polls for the given wall-clock time. Each round drains all queued continuations,
            /// including any they post, then pumps Windows messages and sleeps 20 ms, so 3 s gives
            /// at most about 150 rounds.
            /// </summary>
            public void Run(TimeSpan time)
            {
                DateTime until = DateTime.Now + time;
                while (DateTime.Now < until)
                {
                    while (_queue.TryDequeue(out Action action))
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            Report("回调", ex);
                        }
                    }
                    // Processes pending Windows messages, so any form a callback opened on this
                    // thread keeps responding.
                    Forms.Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// 宿主服务：插件以 GetHostItem 取得 PowerPoint 的 Application
        /// </summary>
        private sealed class HostServices : IServiceProvider
        {
            private readonly Application _application;

            public HostServices(Application application)
            {
                _application = application;
            }

            public object GetService(Type serviceType)
            {
                // Only the Application service is answered; every other service type gets null.
                return serviceType == typeof(Application) ? _application : null;
            }
        }

        /// <summary>
        /// onLoad 收到的功能区界面：InvalidateControl 使该控件的回调重新取值
        /// </summary>
        private sealed class HostRibbonUI : IRibbonUI
        {
            public void InvalidateControl(string ControlID)
            {
                // Only logs the id, so callbacks such as getLabel are not queried again in this
                // host.
                Console.WriteLine("InvalidateControl " + ControlID);
            }
        }

        /// <summary>
        /// 回调收到的控件 IRibbonControl（Id 与标记中的 tag）。该接口由插件程序集声明（嵌入的互操作类型，
        /// 别的程序集不能直接引用），故按名称取得接口，用透明代理实现它。
        /// </summary>
        private static object RibbonControl(string id, string tag)
        {
            // The interface is looked up by full name in the add-in's own assembly, because
            // embedded interop types are distinct per assembly and a type from another assembly
            // would not match the callback's parameter.
            Type controlType = typeof(ThisAddIn).Assembly.GetType("Microsoft.Office.Core.IRibbonControl");
            return new RibbonControlProxy(controlType, id, tag).GetTransparentProxy();
        }

        private sealed class RibbonControlProxy : RealProxy
        {
            private readonly string _id;
            private readonly string _tag;

            public RibbonControlProxy(Type controlType, string id, string tag) : base(controlType)
            {
                _id = id;
                _tag = tag;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Every call on the proxy returns at once: the id for the get_Id getter, the tag
                // string for any other member.
                return new ReturnMessage(call.MethodName == "get_Id" ? _id : _tag, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
