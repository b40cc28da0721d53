/*
 * Keeps a signing request (CPF/CNPJ, alias, pipe object) and shows this form so the user can
 * choose the desktop A1 or the cloud A3 method. Continuar opens the matching dialog modally, then
 * clears the pipe reference, calls stopSignLoop with false and hides the form. The form is shown
 * and hidden through Opacity rather than closed, and each change is marshalled to the form's
 * thread. The radio buttons only swap the preview image.
 */
using BLL;
using INFO;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Callback taking a bool; principal hands child dialogs a version that shows (true) or hides
    /// (false) this form.
    /// </summary>
    public delegate void stopSignLoopType(bool result);

    public partial class principal : Form
    {
        public principal(bool getNonce = false)
        {
            this.getNonce = getNonce;
            InitializeComponent();
        }

        /// <summary>
        /// Passed unchanged to whichever child dialog Continuar creates.
        /// </summary>
        private readonly bool getNonce;

        public stopSignLoopType stopSignLoop;
        public string CpfCnpjRequisicao { get; private set; }
        public string AliasRequisicao { get; private set; }
        public INFONamedPipe NamedPipeRequisicao { get; private set; }

        /// <summary>
        /// Guarda a requisição recebida pelo named pipe e mostra a janela para o usuário escolher o método de assinatura.
        /// </summary>
        public void requisitarAssinaturaDigital(string cpfcnpj, string alias, INFONamedPipe objNamedPipe)
        {
            CpfCnpjRequisicao = cpfcnpj;
            AliasRequisicao = alias;
            NamedPipeRequisicao = objNamedPipe;
            visibilidadeEnabled(true);
        }

        /// <summary>
        /// Drops the pipe reference and tells the stopSignLoop subscriber, if any, that the request
        /// ended with false.
        /// </summary>
        private void finalizarRequisicao()
        {
            NamedPipeRequisicao = null;
            stopSignLoop?.Invoke(false);
        }

        private async void Bt_Continuar_Click(object sender, EventArgs e)
        {
            if (rb_certificadoA1.Checked)
            {
                certificado1 frm = new(getNonce)
                {
                    stopSignLoop = (result) => { visibilidadeEnabled(result); }
                };
                // ShowDialog blocks until the child closes, and meanwhile the child can show or
                // hide this form through its stopSignLoop callback.
                frm.ShowDialog();
                finalizarRequisicao();
                // Hidden again after the request ends, whatever the child reported.
                visibilidadeEnabled(false);
            }
            else if (rb_certificadoEmNuvem.Checked)
            {
                certificadoEmNuvem frm = new(getNonce)
                {
                    stopSignLoop = (result) => { visibilidadeEnabled(result); }
                };
                frm.ShowDialog();
                finalizarRequisicao();
                visibilidadeEnabled(false);
            }
            else if(!rb_certificadoA1.Checked && !rb_certificadoEmNuvem.Checked)
            {
                // With no option checked, the request is kept and the form stays visible after the
                // alert so the user can choose again.
                Alerta frm = new()
                {
                    Titulo = "ALERTA",
                    Descricao = "Selecione uma das duas opções para dar continuidade na assinatura.",
                    tipo = VIDaaSTipoAlerta.warning,
                    getClickOk = () =>
                    {
                        visibilidadeEnabled(true);
                    }
                };
                frm.ShowDialog();
                visibilidadeEnabled(true);
            }
        }

        #region Metodos
        private void visibilidadeEnabled(bool result)
        {
            // Invoke throws without a handle or after disposal, so calls in those states are
            // skipped and change nothing.
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.Invoke(new Action(delegate ()
                {
                    // Opacity 0 hides the window but keeps the form and its handle alive for the
                    // next request.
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
                        img_certificado.Image = Properties.Resources._validoA1;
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
                        img_certificado.Image = Properties.Resources.validoA3;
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
