/*
 * WinForms panel that hosts the WPF search view in an ElementHost.
 */
using System;

namespace CaldaVel.View.Search
{
    /// <summary>
    /// 搜索面板
    /// </summary>
    public partial class searchPanel : System.Windows.Forms.UserControl
    {
        private ucSearch ucSearch1 = null;

        public searchPanel()
        {
            InitializeComponent();
            ucSearch1 = new ucSearch();
            this.elementHost1.Child = ucSearch1;
        }

        /// <summary>
        /// When the window handle is destroyed, the hosted view's web view is cleared and the
        /// reference dropped, so the panel no longer holds the search view.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            ucSearch1.ClearWebView();
            ucSearch1 = null;
        }
    }
}
