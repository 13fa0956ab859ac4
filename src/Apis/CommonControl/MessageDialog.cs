using System.Windows.Forms;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 消息框
    /// </summary>
    public static class MessageDialog
    {
        /// <summary>
        /// 显示 Windows Forms 消息框
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
