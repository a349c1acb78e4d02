// 宿主替身：VSTO 运行时 Microsoft.Office.Tools（Microsoft.Office.Tools.Common.dll）中插件用到的部分：
// 插件基类 AddInBase、工厂 Factory、自定义任务窗格 CustomTaskPane 及其集合。
// 宿主程序用法：new ThisAddIn(new Factory(), 服务提供者(提供 PowerPoint Application))，
// 再经 IEntryPoint 调 Initialize、FinishInitialization（引发 Startup）、RequestService（取功能区）、OnShutdown。
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// VSTO 工厂：同一个功能区工厂、任务窗格集合
    /// </summary>
    public class Factory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory()
        {
            return _ribbonFactory;
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            // Every argument is ignored, so the collection belongs to no Office window; in VSTO,
            // panes added to it appear in the host application's window.
            return new CustomTaskPaneCollection();
        }
    }

    /// <summary>
    /// 插件基类（ThisAddIn 继承）
    /// </summary>
    public class AddInBase : IEntryPoint
    {
        private readonly IServiceProvider _serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 从宿主提供的服务中取得宿主对象（如 PowerPoint 的 Application）
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            // primaryCookie is ignored, and the host object comes straight from the service
            // provider passed to the constructor rather than from Office.
            return (T)_serviceProvider.GetService(type);
        }

        /// <summary>
        /// 交给 Office 的功能区（Ribbon XML）
        /// </summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected virtual object RequestService(Guid serviceGuid)
        {
            return serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
        }

        void IEntryPoint.Initialize()
        {
            Initialize();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        object IEntryPoint.RequestService(Guid serviceGuid)
        {
            return RequestService(serviceGuid);
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }
    }

    /// <summary>
    /// 插件的任务窗格集合
    /// </summary>
    public class CustomTaskPaneCollection : IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            _panes.Add(pane);
            return pane;
        }

        public void Dispose()
        {
            foreach (CustomTaskPane pane in _panes)
            {
                pane.Control.Dispose();
            }
            _panes.Clear();
        }
    }

    /// <summary>
    /// 任务窗格：承载一个 WinForms UserControl；Visible 改变时引发 VisibleChanged
    /// </summary>
    public class CustomTaskPane
    {
        private bool _visible;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; private set; }

        public string Title { get; private set; }

        public MsoCTPDockPosition DockPosition { get; set; }

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        /// <summary>
        /// DockPosition, DockPositionRestrict and Width are only stored here; in Office, setting
        /// them moves or resizes the pane.
        /// </summary>
        public int Width { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Visible changes only through this setter, so VisibleChanged never fires because
                // a user closed the pane, as it does in Office.
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
