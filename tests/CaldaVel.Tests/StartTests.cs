/*
 * Starts the add-in once, lazily, in the same order the VSTO runtime uses, and shares the
 * resulting Application across tests. Startup adds a presentation with one title-only slide,
 * builds ThisAddIn from a Factory and a Host that hands out the Application, then calls Initialize
 * and FinishInitialization. One test checks that PPTApp.App and Globals.ThisAddIn.Application hold
 * that instance and that CXMenu's click handlers are all subscribed. The other loads the embedded
 * CXRibbon.xml and checks its callback names and refreshed control ids against code.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;

namespace CaldaVel.Tests
{
    // 启动：PowerPoint（Office 替身）像 VSTO 运行时一样启动插件；功能区标记与两个功能区的接线
    public class StartTests
    {
        /// <summary>
        /// Lazy means startup runs once per test process, so every reader of Started.Value gets the
        /// same Application; it is internal so other test classes can reuse it.
        /// </summary>
        internal static readonly Lazy<Application> Started = new Lazy<Application>(() =>
        {
            var app = new Application();
            app.Presentations.Add(MsoTriState.msoTrue).Slides.Add(1, PpSlideLayout.ppLayoutTitleOnly);
            IEntryPoint addIn = new ThisAddIn(new Factory(), new Host(app));
            // Initialize must run before FinishInitialization, matching the runtime's order.
            addIn.Initialize();
            addIn.FinishInitialization();
            return app;
        });

        private sealed class Host : IServiceProvider
        {
            private readonly Application _app;
            public Host(Application app) { _app = app; }
            /// <summary>
            /// Only the Application type is served; any other requested service yields null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(Application) ? _app : null;
        }

        [Fact]
        public void Startup_HandsPowerPointToTheAddIn_AndCreatesDesignerRibbonWithEveryClickWired()
        {
            Application app = Started.Value;
            Assert.Same(app, PPTApp.App);
            Assert.Same(app, Globals.ThisAddIn.Application);

            CXMenu menu = Globals.Ribbons.CXMenu;
            Assert.NotNull(menu);
            // Takes each menu field holding a RibbonControl, reads its private Click delegate
            // field by reflection, and flattens the invocation lists into method names; controls
            // without that field give null and are dropped.
            var wired = menu.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(f => f.GetValue(menu)).OfType<RibbonControl>()
                .Select(c => c.GetType().GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(c) as Delegate)
                .Where(d => d != null).SelectMany(d => d.GetInvocationList()).Select(d => d.Method.Name).ToList();
            // DeclaredOnly keeps inherited methods out, two parameters matches a sender and
            // event-args handler, and Distinct collapses overloads.
            var handlers = typeof(CXMenu).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(m => m.Name.EndsWith("_Click") && m.GetParameters().Length == 2).Select(m => m.Name).Distinct().ToList();
            // Without this, an empty handler list would let the Except check pass vacuously.
            Assert.NotEmpty(handlers);
            // Extra or repeated wiring is allowed; only an unsubscribed handler fails, e.g. an
            // unwired Btn_Click leaves ["Btn_Click"].
            Assert.Empty(handlers.Except(wired));
        }

        [Fact]
        public void RibbonMarkup_CallsOnlyExistingCallbacks_AndHoldsEveryRefreshedControl()
        {
            XElement ui;
            using (var s = typeof(CXRibbon).Assembly.GetManifestResourceStream("CaldaVel.CXRibbon.xml"))
                ui = XElement.Load(s);
            // Non-public methods are not counted, so markup naming a private method fails the
            // check.
            var callbacks = typeof(CXRibbon).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .Select(m => m.Name).ToList();
            // Any attribute whose local name starts with on or get, such as onLoad or getLabel, is
            // treated as a callback name.
            var named = ui.DescendantsAndSelf().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                .Select(a => a.Value).Distinct().ToList();
            Assert.Contains("Ribbon_Load", named);
            Assert.Empty(named.Except(callbacks));

            // 代码以 CXRibbon.RefreshControl(ConstUtil.X) 刷新的控件都在标记中
            var ids = ui.Descendants().Select(e => (string)e.Attribute("id")).Where(i => i != null).ToList();
            string src = Path.Combine(RepoRoot(), "src");
            // The regex captures the ConstUtil field name and reflection reads its static value as
            // the control id; an unknown field name makes GetField return null and throws.
            var refreshed = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"RefreshControl\(ConstUtil\.(\w+)\)").Cast<Match>())
                .Select(m => (string)typeof(ConstUtil).GetField(m.Groups[1].Value).GetValue(null)).Distinct().ToList();
            Assert.NotEmpty(refreshed);
            // Each refreshed id must appear as an id attribute somewhere in the markup.
            Assert.Empty(refreshed.Except(ids));
        }

        internal static string RepoRoot()
        {
            // Walks up from the test output directory to the first ancestor containing src; if
            // none has one, Parent reaches null and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
