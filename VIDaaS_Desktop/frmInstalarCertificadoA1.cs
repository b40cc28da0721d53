using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Emissão do certificado A1 por ticket: as mesmas etapas da emissão A3, com a chave RSA 2048 gerada no computador
    /// e guardada no registro do ticket; o certificado emitido fica num PFX protegido pela senha de emissão.
    /// </summary>
    public class frmInstalarCertificadoA1 : Form
    {
        private Rectangle workingArea;
        private string ticket;
        private string senha;
        private bool keychain;
        public bool success = false;
        private bool emitindo = false;

        private ProgressBar barInstalando;
        private Label lblInstalandoCertificado;
        private PictureBox pbLogo;

        public frmInstalarCertificadoA1(Rectangle workingArea, string ticket, string senha, bool keychain)
        {
            this.workingArea = workingArea;
            this.ticket = ticket;
            this.senha = senha;
            this.keychain = keychain;
            InitializeComponent();
        }

        private async void emitir()
        {
            try
            {
                emitindo = true;
                // Progress updates go through Invoke so they run on the bar's thread wherever the
                // continuation resumes.
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 10; }));

                DAL.DALTicket dalTicket = new DAL.DALTicket();
                INFO.INFOTicket infoTicket = dalTicket.ObtemINFOTicket(ticket);
                // A 2048-bit key is generated even when one is stored; FromXmlString then replaces
                // it. Repeated runs for the same ticket therefore reuse the same key.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

                if (infoTicket != null && infoTicket.privKey != null)
                {
                    rsa.FromXmlString(infoTicket.privKey);
                }
                else
                {
                    // First run for this ticket: the key pair is saved under the ticket hash
                    // before anything is sent. The record is then read back so later updates use
                    // the stored row.
                    infoTicket = new INFO.INFOTicket();
                    infoTicket.ticketHash = DAL.DALTicket.calcTicketHash(ticket);
                    infoTicket.privKey = rsa.ToXmlString(true);
                    infoTicket.pubKey = rsa.ToXmlString(false);

                    dalTicket.InserirTicketToken(infoTicket);
                    infoTicket = dalTicket.ObtemINFOTicket(ticket);
                }
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 30; }));

                string cert = null;

                // Reuso: o certificado já emitido para o ticket
                if (infoTicket.token != null)
                {
                    // With a WS token saved from an earlier run, the certificate already issued is
                    // fetched instead of requesting a new one. Only the passphrase is escaped in
                    // the path.
                    var restClientToken = new RESTClient("application/json", BLL.BLLGlobal.Instance.UrlEmissorRequisicao + "ticket/" + ticket + "/token/" + infoTicket.token + "/passphrase/" + Uri.EscapeDataString(senha), "{}", "GET");
                    await restClientToken.SendRequestAsync();

                    if (restClientToken.Success)
                    {
                        JObject resposta = JObject.Parse(restClientToken.ResponseMessage);
                        // The field is accepted as b64 or B64. A failed or empty lookup leaves
                        // cert null, so a new request follows.
                        cert = (string)(resposta["b64"] ?? resposta["B64"]);
                    }
                }

                // Gera novo se não tem reuso
                if (cert == null)
                {
                    // Logs in to the issuer with the configured credentials to get the WS token
                    // that goes into the SOAP request.
                    string restBody = new JObject() { ["user"] = BLL.BLLGlobal.Instance.UsuarioEmissor, ["password"] = BLL.BLLGlobal.Instance.SenhaEmissor }.ToString();
                    var restClient = new RESTClient("application/json", BLL.BLLGlobal.Instance.UrlEmissorAutenticacao, restBody);
                    await restClient.SendRequestAsync();

                    if (!restClient.Success)
                        throw new Exception("Ocorreu um erro durante geração do WS token");
                    string token = (string)JObject.Parse(restClient.ResponseMessage)["token"];

                    string csr = GerarCSR(rsa, "CN=Emissora Exemplo: " + ticket + ", OU=Emissora, O=Exemplo, C=BR");
                    this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 40; }));

                    // Token and CSR are saved before the SOAP call, so a later run can take the
                    // reuse path above with the same key.
                    infoTicket.token = token;
                    infoTicket.csr = csr;
                    dalTicket.AtualizaTicketToken(infoTicket);

                    string soapAction = "urn:certificateRequestFromWindowsA1";
                    // ticket and passphrase are XML-escaped; the CSR is PEM text made of Base64
                    // and dashes.
                    string soapMessage =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.certificaterequest.ws.integration.mobile.ra.example\">" +
                        "<soapenv:Header/><soapenv:Body><ser:certificateRequestFromWindowsA1>" +
                        "<ser:ticket>" + System.Security.SecurityElement.Escape(ticket) + "</ser:ticket>" +
                        "<ser:passphrase>" + System.Security.SecurityElement.Escape(senha) + "</ser:passphrase>" +
                        "<ser:platform>7</ser:platform>" +
                        "<ser:certificateRequestFromPSCB64>" + csr + "</ser:certificateRequestFromPSCB64>" +
                        "<ser:token>" + token + "</ser:token>" +
                        "</ser:certificateRequestFromWindowsA1></soapenv:Body></soapenv:Envelope>";

                    var soapClient = new SOAPClient(BLL.BLLGlobal.Instance.UrlEmissorRA, soapAction, soapMessage);
                    await soapClient.SendRequestAsync();
                    this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 70; }));

                    // Success needs an HTTP success, result code 0 and a certB64 element. A
                    // message element is shown to the user; anything else reports E98 if HTTP
                    // succeeded and E99 if not.
                    if (soapClient.Success && soapClient.ResponseMessage.Contains("<ax21:code>0</ax21:code>") && soapClient.ResponseMessage.Contains("<ax21:certB64>"))
                    {
                        cert = frmInstalarCertificadoA3.GetXmlContent(soapClient.ResponseMessage, "<ax21:certB64>", "</ax21:certB64>");
                    }
                    else if (soapClient.ResponseMessage.Contains("<ax21:message>"))
                    {
                        this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                        string msg = frmInstalarCertificadoA3.GetXmlContent(soapClient.ResponseMessage, "<ax21:message>", "</ax21:message>");
                        MessageBox.Show("Retornado mensagem: " + msg, "Erro durante emissão", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else
                    {
                        this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                        MessageBox.Show("Ocorreu um erro durante emissão: " + soapClient.ResponseMessage, "Erro durante emissão, cod: " + (soapClient.Success ? "E98" : "E99"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                // Removes encoded carriage returns and line breaks so the Base64 decodes and is
                // stored on a single line.
                cert = cert.Replace("&#xd;", "").Replace("\n", "").Replace("\r", "");

                // PFX com a chave privada, protegido pela senha de emissão
                byte[] pfx = PfxGenerator.GeneratePfx(rsa, cert, senha);
                // The ticket record now holds the certificate, its DER bytes and the PFX, which
                // lets the A1 signing window find the key by thumbprint.
                infoTicket.x509 = cert;
                infoTicket.pfx = pfx;
                infoTicket.certificateBytes = Convert.FromBase64String(cert);
                dalTicket.AtualizaTicketToken(infoTicket);

                if (keychain)
                {
                    using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        // PersistKeySet and UserKeySet keep the private key in the current user's
                        // key store after this object is gone; without them the installed
                        // certificate can lose its key.
                        store.Add(new X509Certificate2(pfx, senha, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.UserKeySet));
                    }
                }

                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 100; }));
                success = true;

                MessageBox.Show("Certificado A1 emitido com sucesso!", "Emissão concluída!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                BLL.BLLGlobal.LOG.Error(" Formulário: frmInstalarCertificadoA1 || Método:  emitir() -->  " + ex.Message);
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                MsgBox.Show(ex.Message, "Erro", MsgBox.Buttons.OK, MsgBox.Icon.Error, MsgBox.AnimateStyle.FadeIn, this.Location);
            }
            finally
            {
                // The window closes whenever emitir ends: on success, after a reported error or
                // after an exception. Callers read success to learn the outcome.
                this.Close();
            }
        }

        /// <summary>
        /// Requisição PKCS#10 (PEM) da chave, assinada com SHA256withRSA. Escrita com System.Formats.Asn1: o Mono não tem CertificateRequest.
        /// </summary>
        private static string GerarCSR(RSA rsa, string distinguishedName)
        {
            RSAParameters parametros = rsa.ExportParameters(false);
            AsnWriter chavePublica = new AsnWriter(AsnEncodingRules.DER);
            using (chavePublica.PushSequence())
            {
                // RSAPublicKey is SEQUENCE { modulus, publicExponent }. Unsigned writing adds a
                // leading zero when the top bit is set, so the modulus stays positive.
                chavePublica.WriteIntegerUnsigned(parametros.Modulus);
                chavePublica.WriteIntegerUnsigned(parametros.Exponent);
            }

            AsnWriter info = new AsnWriter(AsnEncodingRules.DER);
            using (info.PushSequence())
            {
                // CertificationRequestInfo holds version 0, the subject, and SubjectPublicKeyInfo
                // with rsaEncryption and NULL parameters.
                info.WriteInteger(0);
                info.WriteEncodedValue(new X500DistinguishedName(distinguishedName).RawData);
                using (info.PushSequence())
                {
                    using (info.PushSequence())
                    {
                        info.WriteObjectIdentifier("1.2.840.113549.1.1.1");
                        info.WriteNull();
                    }
                    info.WriteBitString(chavePublica.Encode());
                }
                // PKCS#10 requires the attributes field even when empty; opening and closing it at
                // once writes an empty [0] SET.
                info.PushSetOf(new Asn1Tag(TagClass.ContextSpecific, 0)).Dispose();
            }
            byte[] infoDer = info.Encode();

            AsnWriter csr = new AsnWriter(AsnEncodingRules.DER);
            using (csr.PushSequence())
            {
                csr.WriteEncodedValue(infoDer);
                using (csr.PushSequence())
                {
                    csr.WriteObjectIdentifier("1.2.840.113549.1.1.11");
                    csr.WriteNull();
                }
                // Signs exactly the DER written above. The OID before it is
                // sha256WithRSAEncryption, matching this SHA-256 PKCS#1 signature.
                csr.WriteBitString(rsa.SignData(infoDer, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }

            // InsertLineBreaks wraps the Base64 at 76 characters, as PEM readers expect.
            return "-----BEGIN CERTIFICATE REQUEST-----\n" + Convert.ToBase64String(csr.Encode(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE REQUEST-----\n";
        }

        private void frmInstalarCertificadoA1_Load(object sender, EventArgs e)
        {
            // An empty working area keeps CenterScreen. Otherwise the window sits at the bottom
            // right of its current screen, its right edge 15% of its width in (a 400-pixel window
            // ends 60 pixels from the edge).
            if (workingArea != Rectangle.Empty)
            {
                workingArea = Screen.GetWorkingArea(this);
                this.Location = new Point(workingArea.Right - (int)(base.Size.Width * 1.15), workingArea.Bottom - base.Size.Height);
            }
        }

        private void frmInstalarCertificadoA1_Shown(object sender, EventArgs e)
        {
            // emitindo keeps issuance from starting a second time.
            if (!emitindo)
            {
                emitir();
            }
        }

        private void InitializeComponent()
        {
            this.pbLogo = new PictureBox();
            this.barInstalando = new ProgressBar();
            this.lblInstalandoCertificado = new Label();
            ((ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Image = VIDaaS_Desktop.Properties.Resources.novovidaaslogo;
            this.pbLogo.Location = new Point(88, 60);
            this.pbLogo.Size = new Size(180, 55);
            this.pbLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            // 
            // barInstalando
            // 
            this.barInstalando.Location = new Point(36, 285);
            this.barInstalando.Name = "barInstalando";
            this.barInstalando.Size = new Size(284, 18);
            // 
            // lblInstalandoCertificado
            // 
            this.lblInstalandoCertificado.ForeColor = Color.DimGray;
            this.lblInstalandoCertificado.Location = new Point(12, 312);
            this.lblInstalandoCertificado.Size = new Size(342, 19);
            this.lblInstalandoCertificado.Text = "Emitindo certificado A1...";
            this.lblInstalandoCertificado.TextAlign = ContentAlignment.BottomCenter;
            // 
            // frmInstalarCertificadoA1
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(365, 511);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.barInstalando);
            this.Controls.Add(this.lblInstalandoCertificado);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Emissão A1";
            this.Load += new EventHandler(this.frmInstalarCertificadoA1_Load);
            this.Shown += new EventHandler(this.frmInstalarCertificadoA1_Shown);
            ((ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
