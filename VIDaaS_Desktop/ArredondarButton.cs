/*
 * Gives a WinForms button rounded corners. It builds a path of four corner arcs from the button's
 * client area and sets that path as the button's Region, which clips how the button is drawn.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace VIDaaS_Desktop
{
    public class ArredondarButton
    {
        public void ArredondaCantosButton(Button pButton, int pCanto)
        {
            Rectangle r;

            r = pButton.ClientRectangle;

            using (GraphicsPath gp = new GraphicsPath())
            {
                // Each arc sits in a pCanto-by-pCanto box in one corner and sweeps 90 degrees,
                // starting at 180, 270, 0 and 90 in turn. The path joins the arc ends with
                // straight edges. For pCanto 20 on a 100x40 button, the right-hand boxes start at
                // x=80.
                gp.AddArc(r.X - 1, r.Y - 1, pCanto, pCanto, 180, 90);
                gp.AddArc(r.X + r.Width - pCanto, r.Y - 1, pCanto, pCanto, 270, 90);
                gp.AddArc(r.X + r.Width - pCanto, r.Y + r.Height - pCanto, pCanto, pCanto, 0, 90);
                gp.AddArc(r.X - 1, r.Y + r.Height - pCanto, pCanto, pCanto, 90, 90);

                pButton.Region = new Region(gp);
            }
        }
    }
}
