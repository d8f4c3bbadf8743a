using System;
using System.Windows.Forms;

namespace WelleFen.Tools
{
    static class MessageBoxEx
    {
        /// <summary>
        /// Shows the box on the owner's thread, so that worker threads may call it.
        /// </summary>
        public static DialogResult Show(Control owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (owner.InvokeRequired)
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => MessageBox.Show(owner, text, caption, buttons, icon)));
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
