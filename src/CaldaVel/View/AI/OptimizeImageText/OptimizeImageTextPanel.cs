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
        private ucOptimizeImageText ucSuperDoc1 = null;

        public OptimizeImageTextPanel()
        {
            InitializeComponent();
            ucSuperDoc1 = new ucOptimizeImageText();
            this.elementHost1.Child = ucSuperDoc1;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            ucSuperDoc1.ClearResource();
            ucSuperDoc1 = null;
        }

    }

}
