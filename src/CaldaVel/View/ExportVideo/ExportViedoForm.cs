/*
 * Borderless WinForms dialog that resizes itself through CommonUtil.ResizeFormSize and hosts the
 * WPF ucExportVideo control, passing itself so the control can hide it.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Entity;

namespace CaldaVel.View.ExportVideo {
    public partial class ExportViedoForm : CXForm {

        public ExportViedoForm() {
            InitializeComponent();
            Graphics graphic = this.CreateGraphics();
            this.ClientSize = Utils.CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width-1;
            this.elementHost1.Height = this.Height-1;
            elementHost1.Child = new ucExportVideo(this);
        }
    }
}
