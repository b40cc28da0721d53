using System.Windows.Forms;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Barra de progresso das telas de emissão.
    /// </summary>
    public class NewProgressBar : ProgressBar
    {
    }
}
