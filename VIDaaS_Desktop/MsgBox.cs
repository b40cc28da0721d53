using System.Drawing;
using System.Windows.Forms;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Caixa de mensagem das telas: mostra o texto no FormMsg, na posição da tela que a chamou.
    /// </summary>
    public static class MsgBox
    {
        public enum Buttons { OK }

        public enum Icon { Error }

        public enum AnimateStyle { FadeIn }

        /// <summary>
        /// Location is applied as given, via StartPosition Manual, so pass screen coordinates.
        /// </summary>
        public static DialogResult Show(string text, string title, Buttons buttons, Icon icon, AnimateStyle style, Point location)
        {
            using (FormMsg frm = new FormMsg() { MsgValue = text, Text = title, StartPosition = FormStartPosition.Manual, Location = location })
            {
                if (icon == Icon.Error)
                {
                    frm.Icon = SystemIcons.Error;
                    frm.ShowIcon = true;
                }
                frm.ShowDialog();
                // With Buttons.OK the result is always OK, whatever the dialog set.
                return buttons == Buttons.OK ? DialogResult.OK : frm.DialogResult;
            }
        }
    }
}
