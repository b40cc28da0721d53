using BLL;
using INFO;

namespace VIDaaS_Desktop
{
    public delegate void stopSignLoopType(bool result);

    public partial class principal : Form
    {
        public principal(bool getNonce = false)
        {
            this.getNonce = getNonce;
            InitializeComponent();
        }

        private readonly bool getNonce;

        private async void Bt_Continuar_Click(object sender, EventArgs e)
        {
            if (rb_certificadoA1.Checked)
            {
                certificado1 frm = new(getNonce)
                {
                    stopSignLoop = (result) => { visibilidadeEnabled(result); }
                };
                frm.ShowDialog();
                visibilidadeEnabled(false);
            }
            else if (rb_certificadoEmNuvem.Checked)
            {
                certificadoEmNuvem frm = new(getNonce)
                {
                    stopSignLoop = (result) => { visibilidadeEnabled(result); }
                };
                frm.ShowDialog();
                visibilidadeEnabled(false);
            }
            else if(!rb_certificadoA1.Checked && !rb_certificadoEmNuvem.Checked)
            {
                Alerta frm = new()
                {
                    Titulo = "ALERTA",
                    Descricao = "Selecione uma das duas opções para dar continuidade na assinatura.",
                    tipo = VIDaaSTipoAlerta.warning,
                    getClickOk = () =>
                    {
                        visibilidadeEnabled(false);
                    }
                };
                frm.ShowDialog();
                visibilidadeEnabled(false);
            }
        }

        #region Metodos
        private void visibilidadeEnabled(bool result)
        {
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.Invoke(new Action(delegate ()
                {
                    if (result)
                        this.Opacity = 1;
                    else
                        this.Opacity = 0;
                }));
            }
        }
        #endregion

        private void rb_certificadoA1_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_certificadoA1 != null)
            {
                if (rb_certificadoA1.Checked)
                {
                    if (img_certificado != null) 
                    {
                        img_certificado.Image = Properties.Resource._validoA1;
                        img_certificado.SizeMode = PictureBoxSizeMode.StretchImage;
                    }
                }
            }
        }

        private void rb_certificadoA3_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_certificadoEmNuvem != null)
            {
                if (rb_certificadoEmNuvem.Checked)
                {
                    if (img_certificado != null)
                    {
                        img_certificado.Image = Properties.Resource.validoA3;
                        img_certificado.SizeMode = PictureBoxSizeMode.StretchImage;
                    }
                }
            }
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
