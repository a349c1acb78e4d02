using System;
using System.Reflection;
using CaldaVel.Entity;
using Microsoft.Office.Tools.Ribbon;

namespace CaldaVel
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// 最新版本信息（检查更新时填充）
        /// </summary>
        public static UpdateInfo UpdateInfo = new UpdateInfo();

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // 功能区加载前：记录当前 PowerPoint 应用
            PPTApp.App = this.Application;
            PPTApp.IsPowerPoint = true;
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// 提供给 PowerPoint 的功能区（Ribbon XML）
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // Office calls this before Startup, so PPTApp.App is not yet set while the ribbon
            // object is built.
            return new CXRibbon();
        }

        /// <summary>
        /// 比较本地版本与服务器最新版本，有新版本时置 UpdateInfo.IsUpdate
        /// </summary>
        public static void CheckUpgrade()
        {
            // Compares against the executing assembly's version. A latest value that is null,
            // empty or malformed leaves IsUpdate false. Missing parts count as lower, so 1.2 is
            // not newer than 1.2.0.0.
            Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;
            UpdateInfo.IsUpdate = Version.TryParse(UpdateInfo.latestVersion, out Version latestVersion)
                                  && latestVersion > curVersion;
        }

        /// <summary>
        /// 显示分享（链接与二维码）窗口
        /// </summary>
        public static void ShowQMBox(object sender, RibbonControlEventArgs e)
        {
            CXRibbon.SetShare();
        }

        #region VSTO 生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
