/*
 * Form shown when a cloud document cannot be opened; InitializeComponent builds its content.
 */
using System.Windows.Forms;

namespace CaldaVel.View.SuperDoc
{
    /// <summary>
    /// 打开云端文稿出错时的提示
    /// </summary>
    public partial class SuperDocErrorForm : Form
    {
        public SuperDocErrorForm()
        {
            InitializeComponent();
        }
    }
}
