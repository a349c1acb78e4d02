/*
 * Borderless WinForms dialog that hosts the WPF ucShareSet control for a given share id, sized the
 * same way as the other hosted dialogs.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaVel.Entity;

namespace CaldaVel.View.DocShare {
    public partial class ShareSetForm : CXForm {

        /// <summary>
        /// Builds only the designer layout, with no hosted control and no resizing.
        /// </summary>
        public ShareSetForm() {
            InitializeComponent();
        }

        public ShareSetForm(string shareId) {
            InitializeComponent();
            Graphics graphic = this.CreateGraphics();
            this.ClientSize = Utils.CommonUtil.ResizeFormSize(graphic, this.ClientSize);
            this.elementHost1.Width = this.Width - 1;
            this.elementHost1.Height = this.Height - 1;
            elementHost1.Child = new ucShareSet(shareId, this);
        }
    }
}
