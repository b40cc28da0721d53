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

        public static DialogResult Show(string text, string title, Buttons buttons, Icon icon, AnimateStyle style, Point location)
        {
            using (FormMsg frm = new FormMsg() { MsgValue = text, Text = title, StartPosition = FormStartPosition.Manual, Location = location })
            {
                if (icon == Icon.Error)
                {
                    frm.Icon = SystemIcons.Error;
                    frm.ShowIcon = true;
                }
                if (style == AnimateStyle.FadeIn)
                {
                    frm.Opacity = 0;
                    System.Windows.Forms.Timer tmrFade = new System.Windows.Forms.Timer() { Interval = 20 };
                    tmrFade.Tick += (s, e) => { frm.Opacity = System.Math.Min(1, frm.Opacity + 0.1); if (frm.Opacity >= 1) tmrFade.Stop(); };
                    frm.Shown += (s, e) => tmrFade.Start();
                    frm.FormClosed += (s, e) => tmrFade.Dispose();
                }
                frm.ShowDialog();
                return buttons == Buttons.OK ? DialogResult.OK : frm.DialogResult;
            }
        }
    }
}
