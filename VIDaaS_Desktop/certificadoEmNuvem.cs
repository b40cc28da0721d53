/*
 * Completes the pending signing request of the main window with a cloud-held A3 certificate. It
 * first looks for a still-valid session token cached for the certificate's fingerprint; only
 * without one does it show a QR code, poll until the user authorizes on the phone and exchange the
 * code for a token. The token is put in BLLGlobal.Instance.TokenAcesso, then the request is
 * encrypted or signed through the BLL, the JSON is sent back through the named pipe server, the
 * signing loop is stopped and the form closes. Any failure leaves the form open with a message.
 */
using BLL;
using INFO;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Assinar em Nuvem - A3: autoriza pelo QR Code do VIDaaS (ou pelo token de sessão guardado) e assina a requisição que a janela principal guarda.
    /// </summary>
    public class certificadoEmNuvem : Form
    {
        public stopSignLoopType stopSignLoop;
        private readonly bool getNonce;

        private PictureBox pbQrCode;
        private Label lblMensagem;
        private Button btnFechar;

        public certificadoEmNuvem(bool getNonce = false)
        {
            this.getNonce = getNonce;
            InitializeComponent();
        }

        /// <summary>
        /// An async void event handler, so every exception is caught inside; one that escaped would
        /// not reach the code that showed the form.
        /// </summary>
        private async void certificadoEmNuvem_Shown(object sender, EventArgs e)
        {
            try
            {
                INFONamedPipe objNamedPipe = Program.frmPrincipal?.NamedPipeRequisicao;
                if (objNamedPipe == null)
                {
                    lblMensagem.Text = "Não há requisição de assinatura para assinar.";
                    return;
                }

                string strAlias = Program.frmPrincipal.AliasRequisicao;
                string strFingerprint = new BLLGerenciarCertificado().ObterCertificateFingerprintDoAlias(strAlias);
                // autorizar runs only when no valid token is cached; an expired cached token is
                // removed by ObterTokenAutorizacaoValido, and only signature_session tokens are
                // ever cached.
                INFOTokenAutorizacaoParametro objToken = new BLLGerenciarTokenAutorizacao().ObterTokenAutorizacaoValido(strFingerprint) ?? await autorizar(strAlias, strFingerprint);
                // autorizar has already put the reason in the label when it returns null.
                if (objToken == null)
                    return;

                lblMensagem.Text = "Assinando...";
                // Shared through the global instance, so the next request that authorizes
                // overwrites it.
                BLLGlobal.Instance.TokenAcesso = objToken.AccessToken;
                // ENCRYPT goes to EncryptDecrypt and every other action to Assinar; a null result
                // or a null JsonRetornoAPI both end as the refusal message below.
                string strJsonRetorno = objNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ENCRYPT
                    ? (await new BLLEncryptDecrypt().EncryptDecrypt(objNamedPipe, strAlias))?.JsonRetornoAPI
                    : (await new BLLAssinarDados().Assinar(objNamedPipe, strAlias))?.JsonRetornoAPI;

                if (strJsonRetorno == null)
                {
                    lblMensagem.Text = "O VIDaaS recusou a assinatura. Tente novamente.";
                    return;
                }

                GerenciarServidorNamedPipes.RetornoAssinaturaDigital(strJsonRetorno);
                stopSignLoop?.Invoke(false);
                this.Close();
            }
            catch (Exception ex)
            {
                BLLGlobal.LOG.Error(" Formulário: certificadoEmNuvem || Método:  certificadoEmNuvem_Shown() -->  " + ex.Message);
                lblMensagem.Text = "Não foi possível realizar a assinatura: " + ex.Message;
            }
        }

        /// <summary>
        /// Mostra o QR Code da autorização e espera, até TempoEspera segundos, a leitura pelo aplicativo VIDaaS; troca o código pelo token de acesso.
        /// </summary>
        private async Task<INFOTokenAutorizacaoParametro> autorizar(string strAlias, string strFingerprint)
        {
            // The same instance requests the authorization and polls for its code.
            BLLAutorizacaoUsoChave objBLLAutorizacao = new BLLAutorizacaoUsoChave();
            INFOValidadeToken objValidadeToken = new BLLGerenciarCertificado().ObterValidadeToken(strFingerprint);
            // Item1 identifies the authorization for polling and Item2 holds the QR code image
            // bytes; a null result or empty bytes stop here.
            var objQrCode = await objBLLAutorizacao.BoSolicitarAutorizacaoUsoChavePrivada(Program.frmPrincipal.CpfCnpjRequisicao, INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, strAlias, objValidadeToken);
            if (objQrCode == null || objQrCode.Item2.Length == 0)
            {
                lblMensagem.Text = "Não foi possível solicitar a autorização ao VIDaaS.";
                return null;
            }

            // Image.FromStream needs its stream open for the image's lifetime, so it is copied
            // into a new Bitmap and both the stream and the first image can be disposed.
            using (MemoryStream ms = new MemoryStream(objQrCode.Item2))
            using (Image objImagem = Image.FromStream(ms))
                pbQrCode.Image = new Bitmap(objImagem);
            lblMensagem.Text = "Leia o QR Code com o aplicativo VIDaaS para autorizar a assinatura.";

            string strCodigo = string.Empty;
            // One poll per pass with a one-second wait after each miss, so TempoEspera 120 gives
            // at most 120 polls; 0 polls never and times out at once, and closing the form ends
            // the loop early.
            for (long i = 0; i < BLLGlobal.Instance.TempoEspera && strCodigo == string.Empty && !this.IsDisposed; i++)
            {
                strCodigo = await objBLLAutorizacao.BoVerificarObterCodigoAutorizacao(objQrCode.Item1);
                if (strCodigo == string.Empty)
                    await Task.Delay(1000);
            }
            if (strCodigo == string.Empty)
            {
                lblMensagem.Text = "O tempo para autorizar a assinatura terminou.";
                return null;
            }

            BLLGerenciarTokenAutorizacao objBLLToken = new BLLGerenciarTokenAutorizacao();
            // The fingerprint lets a signature_session token be cached, so later requests for the
            // same certificate skip the QR code until it expires.
            INFOTokenAutorizacaoParametro objToken = (await objBLLToken.BoObterTokenAutorizacao(objBLLToken.CriarSolicitacaoToken(strCodigo), strFingerprint)).ObjInfoTokenAutorizacaoParametro;
            // An empty access token means the API answered with an error, whose description is
            // shown.
            if (string.IsNullOrEmpty(objToken.AccessToken))
            {
                lblMensagem.Text = "A autorização foi recusada: " + objToken.ErrorDescription;
                return null;
            }
            return objToken;
        }

        /// <summary>
        /// Closing here sends nothing back through the pipe and leaves stopSignLoop uninvoked.
        /// </summary>
        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.pbQrCode = new PictureBox();
            this.lblMensagem = new Label();
            this.btnFechar = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbQrCode)).BeginInit();
            this.SuspendLayout();
            // 
            // pbQrCode
            // 
            this.pbQrCode.Location = new Point(70, 20);
            this.pbQrCode.Size = new Size(260, 260);
            this.pbQrCode.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lblMensagem
            // 
            this.lblMensagem.Location = new Point(20, 290);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.Size = new Size(360, 50);
            this.lblMensagem.Text = "Solicitando autorização...";
            this.lblMensagem.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnFechar
            // 
            this.btnFechar.Location = new Point(150, 350);
            this.btnFechar.Size = new Size(100, 30);
            this.btnFechar.Text = "Fechar";
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            // 
            // certificadoEmNuvem
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(400, 395);
            this.Controls.Add(this.pbQrCode);
            this.Controls.Add(this.lblMensagem);
            this.Controls.Add(this.btnFechar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Assinar em Nuvem - A3";
            this.Shown += new EventHandler(this.certificadoEmNuvem_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbQrCode)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
