/*
 * Shows an info-type CXMessage with the given title and text, owned by PPTApp.Instance, and
 * returns its result.
 */
using System.Windows.Forms;
using CaldaVel.Entity;
using CaldaVel.Utils;

namespace CaldaVel.View
{
    /// <summary>
    /// 彩漩样式的消息框（由 CXMessage 显示）
    /// </summary>
    public static class ThemedMessageBox
    {
        public static DialogResult Show(string title, string text)
        {
            return new CXMessage.CXMessage(EMessageType.info, title, text).ShowDialog(PPTApp.Instance);
        }
    }
}
