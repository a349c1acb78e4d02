/*
 * Windows Forms wrapper that hosts a WPF ucSmartPicture in a docked ElementHost and disposes that
 * control's web view when its own handle is destroyed.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using Microsoft.Office.Tools;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Forms;

namespace CaldaVel.View.AI.SmartPicture
{
    public partial class SmartPicturePanel : System.Windows.Forms.UserControl
    {
        private ucSmartPicture ucSmartPicture1 = null;

        public SmartPicturePanel() {
            InitializeComponent();
            ucSmartPicture1 = new ucSmartPicture();
            this.elementHost1.Child = ucSmartPicture1;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // This releases the WebView2 browser that the WPF control owns, and the field is
            // cleared afterwards.
            ucSmartPicture1.ClearWebView();
            ucSmartPicture1 = null;
        }
    }
}
