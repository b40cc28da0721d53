using System.Drawing;
using System.Windows.Forms;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Barra de progresso desenhada pelo programa (sem o estilo do sistema), usada nas telas de emissão.
    /// </summary>
    public class NewProgressBar : ProgressBar
    {
        public NewProgressBar()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rec = new Rectangle(0, 0, this.Width * (this.Value - this.Minimum) / System.Math.Max(1, this.Maximum - this.Minimum), this.Height);
            e.Graphics.FillRectangle(Brushes.WhiteSmoke, this.ClientRectangle);
            e.Graphics.FillRectangle(Brushes.YellowGreen, rec);
        }
    }
}
