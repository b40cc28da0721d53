/*
 * Completes the pending signing request of the main window on this computer with an A1 certificate
 * issued by ticket. When shown, it finds the installed ticket whose certificate thumbprint matches
 * the request, then either encrypts the value with the certificate's public key or signs it with
 * the private key kept as RSA XML. The JSON result goes back through the named pipe server, the
 * signing loop is told to stop and the form closes; on any failure the form stays open with the
 * message in its label.
 */
using BLL;
using DAL;
using INFO;
using Newtonsoft.Json;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Assinar no Desktop - A1: assina (ou criptografa) no computador a requisição que a janela principal guarda, com a chave do
    /// certificado A1 emitido por ticket (registro do ticket: privKey em RSA.ToXmlString(true) e x509 o certificado).
    /// </summary>
    public class certificado1 : Form
    {
        /// <summary>
        /// Invoked with false only after a result has been sent back through the pipe; closing with
        /// Fechar does not invoke it.
        /// </summary>
        public stopSignLoopType stopSignLoop;
        private readonly bool getNonce;

        private Label lblMensagem;
        private Button btnFechar;

        public certificado1(bool getNonce = false)
        {
            this.getNonce = getNonce;
            InitializeComponent();
        }

        private void certificado1_Shown(object sender, EventArgs e)
        {
            try
            {
                // The ?. covers a null main window as well as no pending request; both end with
                // the same message.
                INFONamedPipe objNamedPipe = Program.frmPrincipal?.NamedPipeRequisicao;
                if (objNamedPipe == null)
                {
                    lblMensagem.Text = "Não há requisição de assinatura para assinar.";
                    return;
                }

                // X509Certificate2.Thumbprint is upper-case hex, so the request's value is
                // upper-cased and trimmed to compare; a null thumbprint becomes empty and matches
                // no ticket.
                string strThumbprint = (objNamedPipe.Thumbprint ?? string.Empty).ToUpper().Trim();
                // Tickets without a key or certificate are skipped, and certificates are decoded
                // one by one until the first match; a ticket with bad Base64 or certificate data
                // throws into the catch.
                INFOTicket objTicket = new DALTicket().ListarTicketsInstalados().FirstOrDefault(t => t.privKey != null && t.x509 != null
                    && new X509Certificate2(Convert.FromBase64String(t.x509)).Thumbprint == strThumbprint);
                if (objTicket == null)
                {
                    lblMensagem.Text = "A chave privada do certificado A1 não foi encontrada neste computador.";
                    return;
                }

                string strAlias = Program.frmPrincipal.AliasRequisicao;
                byte[] bytValor = Convert.FromBase64String(objNamedPipe.ValorBase64);
                // Null properties are left out of the JSON instead of being written as null.
                JsonSerializerSettings objConfiguracao = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                string strJsonRetorno;

                // Encryption uses PKCS#1 v1.5, which takes at most key length minus 11 bytes: 245
                // bytes for a 2048-bit key; more throws into the catch.
                if (objNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ENCRYPT)
                {
                    using (RSA rsaPublica = new X509Certificate2(Convert.FromBase64String(objTicket.x509)).GetRSAPublicKey())
                        strJsonRetorno = JsonConvert.SerializeObject(new INFOEncryptParametro() { Data = Convert.ToBase64String(rsaPublica.Encrypt(bytValor, RSAEncryptionPadding.Pkcs1)), CertificateAlias = strAlias }, objConfiguracao);
                }
                else
                {
                    byte[] bytAssinatura;
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                        // The XML carries the full private key, D included, which both signing
                        // paths below need.
                        rsa.FromXmlString(objTicket.privKey);
                        // HashAlgorithm is an OID; its FriendlyName, such as "sha256", is
                        // upper-cased to "SHA256" for HashAlgorithmName, and SignHash expects
                        // bytValor to be a hash of that algorithm's length. Every other action
                        // that is not ENCRYPT signs the bytes as given, with no hash step.
                        bytAssinatura = objNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ASSINATURA_DIGITAL
                            ? rsa.SignHash(bytValor, new HashAlgorithmName(new Oid(objNamedPipe.HashAlgorithm).FriendlyName.ToUpperInvariant()), RSASignaturePadding.Pkcs1)
                            : assinarSemAlgoritmoHash(rsa.ExportParameters(true), bytValor);
                    }
                    // One signature entry is sent, with a fresh GUID as its ID and the signature
                    // in Base64.
                    strJsonRetorno = JsonConvert.SerializeObject(new INFOAssinaturaParametro()
                    {
                        CertificateAlias = strAlias,
                        ListaAssinaturas = new List<INFOAssinaturaDigitalParametro>() { new INFOAssinaturaDigitalParametro() { ID = Guid.NewGuid().ToString(), RawSignature = Convert.ToBase64String(bytAssinatura) } }
                    }, objConfiguracao);
                }

                // The result is sent before the loop is stopped and the form closes, so the
                // waiting client gets its answer first.
                GerenciarServidorNamedPipes.RetornoAssinaturaDigital(strJsonRetorno);
                stopSignLoop?.Invoke(false);
                this.Close();
            }
            catch (Exception ex)
            {
                BLLGlobal.LOG.Error(" Formulário: certificado1 || Método:  certificado1_Shown() -->  " + ex.Message);
                lblMensagem.Text = "Não foi possível realizar a assinatura: " + ex.Message;
            }
        }

        /// <summary>
        /// NONEwithRSA: bloco PKCS#1 v1.5 tipo 1 sobre os bytes recebidos, elevado ao expoente privado.
        /// </summary>
        private static byte[] assinarSemAlgoritmoHash(RSAParameters objChave, byte[] bytValor)
        {
            // k is the modulus size in bytes; PKCS#1 v1.5 type 1 needs 00 01, at least eight FF
            // bytes and a 00 separator, hence the limit of k minus 11 (245 for k = 256).
            int intTamanho = objChave.Modulus.Length;
            if (bytValor.Length > intTamanho - 11)
                throw new CryptographicException("Valor grande demais para a chave.");

            // The block is 00 01 FF..FF 00 value: bytes 0 and the separator keep their default
            // zero. With k = 256 and 32 input bytes, indexes 2 to 222 get FF, index 223 stays 0
            // and the value fills 224 to 255.
            byte[] bytBloco = new byte[intTamanho];
            bytBloco[1] = 0x01;
            for (int i = 2; i < intTamanho - bytValor.Length - 1; i++)
                bytBloco[i] = 0xFF;
            Array.Copy(bytValor, 0, bytBloco, intTamanho - bytValor.Length, bytValor.Length);

            // Raw RSA with the private exponent: signature = block^D mod Modulus, all three read
            // as unsigned big-endian numbers.
            BigInteger objAssinatura = BigInteger.ModPow(inteiroSemSinal(bytBloco), inteiroSemSinal(objChave.D), inteiroSemSinal(objChave.Modulus));
            // ToByteArray is little-endian with a possible sign byte, so it is reversed to
            // big-endian and leading zeros are dropped, then left-padded to exactly k bytes: a
            // 255-byte result gets one zero in front to make 256.
            byte[] bytAssinatura = Enumerable.Reverse(objAssinatura.ToByteArray()).SkipWhile(b => b == 0).ToArray();
            return new byte[intTamanho - bytAssinatura.Length].Concat(bytAssinatura).ToArray();
        }

        /// <summary>
        /// Reversed to little-endian with a 0 byte appended so a high first byte is not read as a
        /// sign: {0x80} becomes 128, not -128.
        /// </summary>
        private static BigInteger inteiroSemSinal(byte[] bytBigEndian)
        {
            return new BigInteger(Enumerable.Reverse(bytBigEndian).Concat(new byte[] { 0 }).ToArray());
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
            this.lblMensagem = new Label();
            this.btnFechar = new Button();
            this.SuspendLayout();
            // 
            // lblMensagem
            // 
            this.lblMensagem.Location = new Point(20, 20);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.Size = new Size(360, 60);
            this.lblMensagem.Text = "Assinando...";
            this.lblMensagem.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnFechar
            // 
            this.btnFechar.Location = new Point(150, 90);
            this.btnFechar.Size = new Size(100, 30);
            this.btnFechar.Text = "Fechar";
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            // 
            // certificado1
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(400, 135);
            this.Controls.Add(this.lblMensagem);
            this.Controls.Add(this.btnFechar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Assinar no Desktop - A1";
            this.Shown += new EventHandler(this.certificado1_Shown);
            this.ResumeLayout(false);
        }
    }
}
