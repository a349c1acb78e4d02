/*
 * Windows Forms user control that fills itself with a docked ElementHost and places a WPF
 * ucOptimizeImageText inside it. When this control's window handle is destroyed, it asks that WPF
 * control to release its resources and drops the reference.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.AI.SmartPicture;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Web.WebView2.Core;
using System;
using System.Text.Json;
using System.Windows.Forms;

namespace CaldaVel.View.AI.OptimizeImageText
{
    public partial class OptimizeImageTextPanel : System.Windows.Forms.UserControl
    {
        private ucOptimizeImageText ucOptimizeImageText1 = null;

        public OptimizeImageTextPanel()
        {
            // This must run before the next lines, since it creates elementHost1.
            InitializeComponent();
            ucOptimizeImageText1 = new ucOptimizeImageText();
            this.elementHost1.Child = ucOptimizeImageText1;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            ucOptimizeImageText1.ClearResource();
            ucOptimizeImageText1 = null;
        }

    }

}
