/*
 * Issues a smart-card certificate from a small progress form. When the form is first shown, emitir
 * finds or creates a persisted RSA key on the chosen CNG provider and records it against the
 * ticket through DAL.DALTicket. It then either fetches a certificate already requested for that
 * ticket, or gets a service token, builds a CSR and sends a SOAP request. The returned certificate
 * is paired with the key and written onto the key through CryptoAPI or CNG, chosen by the capi
 * flag. The stored ticket record is shared between runs: its container name, token, CSR and
 * certificate let a later run pick up where an earlier one stopped.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Progress window for one issuance; it hides itself when emitir finishes, whatever the
    /// outcome, and exposes the result through success.
    /// </summary>
    public class frmInstalarCertificadoA3 : Form
    {
        /// <summary>
        /// Doubles as a flag: a non-empty value passed in makes the Load handler reposition the
        /// form, and the handler then overwrites this field with the real screen working area.
        /// </summary>
        private Rectangle workingArea;
        /// <summary>
        /// Sent to the service in the REST path and the SOAP body, and hashed by DAL.DALTicket to
        /// key the stored record.
        /// </summary>
        private string ticket;
        /// <summary>
        /// Passphrase sent URL-escaped in the reuse request and XML-escaped in the SOAP body.
        /// </summary>
        private string senha;
        /// <summary>
        /// CNG key storage provider name, used to create the key and to reopen it by container name
        /// for the CSR and for loading the certificate.
        /// </summary>
        private string provider;
        /// <summary>
        /// CryptoAPI provider name, read only when capi is true to bind the certificate through
        /// advapi32.
        /// </summary>
        private string providerCapi;
        /// <summary>
        /// Chooses how the certificate is bound to the key: true goes through
        /// SetCertificateToKey_CAPI, false through SetCertificateToKey_CNG.
        /// </summary>
        private bool capi;
        /// <summary>
        /// Set to true only after the certificate has been bound to the key; every early return and
        /// exception leaves it false.
        /// </summary>
        public bool success = false;
        private BLL.BLLGerenciarCertificado objBLLGerenciarCertificado = null;
        /// <summary>
        /// Set when emitir starts and never cleared, so emission starts at most once per form
        /// instance.
        /// </summary>
        private bool emitindo = false;

        private ProgressBar barInstalando;
        private Label label2;
        private Label lblInstalandoCertificado;
        private PictureBox pbLogo;
        private IContainer components = null;

        /// <summary>
        /// Only stores the arguments and builds the controls; emission does not begin until the
        /// Shown event.
        /// </summary>
        public frmInstalarCertificadoA3(Rectangle workingArea, string ticket, string senha, string provider, string providerCapi, bool capi)
        {
            this.workingArea = workingArea;
            this.ticket = ticket;
            this.senha = senha;
            this.provider = provider;
            this.providerCapi = providerCapi;
            this.capi = capi;
            this.emitindo = false;
            InitializeComponent();
        }

        /// <summary>
        /// Async void started from the Shown handler, so its exceptions cannot reach a caller; the
        /// outer catch reports them, and finally hides the form on every path, including the early
        /// returns after error dialogs.
        /// </summary>
        private async void emitir()
        {
            try
            {
                emitindo = true;

                // Invoke marshals each progress update to the thread that owns the bar; the values
                // 10, 30, 40, 70 and 100 mark the stages of the run.
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 10; }));

                DAL.DALTicket dalTicket = new DAL.DALTicket();

                // A stored record means a key was already created for this ticket on an earlier
                // run, so its container name and label are reused instead of generating another
                // key.
                INFO.INFOTicket infoTicket = dalTicket.ObtemINFOTicket(ticket);

                // Tamanho da chave
                int keySize = 2048;

                String containerName = null;
                String keyLabel = null;

                // The record is only checked for null here; it is then dereferenced below for its
                // token.
                if (infoTicket != null) {
                    containerName = infoTicket.a3ContainerName;
                    keyLabel = infoTicket.a3KeyLabel;
                }
                else
                {
                    // A new key is named by the current Unix time in milliseconds, used as both
                    // container name and label; for example 1700000000000 gives the string
                    // "1700000000000" for both.
                    Int64 ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    containerName = ms.ToString();
                    keyLabel = ms.ToString();

                    // Gera o par de chaves RSA
                    using (var providerHandle = OpenProvider(provider))
                    {
                        // Both handles are disposed right after creation; the key stays persisted
                        // under containerName and is reopened later with CngKey.Open.
                        using (var keyHandle = CreateKey(providerHandle, containerName, keySize, keyLabel))
                        {
                            System.Diagnostics.Debug.WriteLine("Par de chaves RSA 2048 gerado com sucesso no smartcard!");

                            this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 30; }));
                        }
                    }


                    // The new record starts with no token and no certificate, so the reuse branch
                    // below is skipped and a full request is made.
                    infoTicket = new INFO.INFOTicket();
                    infoTicket.ticketHash = DAL.DALTicket.calcTicketHash(ticket);
                    infoTicket.token = null;
                    infoTicket.x509 = null;

                    infoTicket.a3ContainerName = containerName;
                    infoTicket.a3KeyLabel = keyLabel;
                    
                    // The record is read back after insertion so the later token and CSR updates
                    // act on the stored row.
                    dalTicket.InserirTicketToken(infoTicket);
                    infoTicket = dalTicket.ObtemINFOTicket(ticket);
                    
                }




                // cert stays null unless a certificate text is found; null is what sends control
                // into the new-issuance branch.
                string cert = null;
                // Gerar a requisição de emissão

                X509Certificate2 certificate = null;

                // A token saved by an earlier run means a request was already sent, so the
                // certificate is fetched with that token rather than requested again.
                if (infoTicket.token != null)
                {
                    // Ticket, token and escaped passphrase travel in the URL path of a GET request
                    // with an empty JSON body.
                    var restClientToken = new RESTClient(
                        "application/json",
                        "https://request.emissor-certificados.example/v1/request/certificate/ticket/"+ticket+ "/token/" + infoTicket.token+ "/passphrase/"+ Uri.EscapeDataString(senha),
                        "{}",
                        "GET");

                    await restClientToken.SendRequestAsync();

                    System.Diagnostics.Debug.WriteLine("Response REST Message: " + restClientToken.ResponseMessage);
                    // On a failed request cert stays null and a fresh request is made below.
                    if (restClientToken.Success)
                    {
                        JObject resposta = JObject.Parse(restClientToken.ResponseMessage);
                        // The field is accepted as either "b64" or "B64"; if neither is present
                        // cert stays null.
                        if (!resposta.ContainsKey("b64"))
                        {
                            if (resposta.ContainsKey("B64"))
                            {
                                cert  = (string)resposta["B64"];
                            }
                        }
                        else
                        {
                            cert = (string)resposta["b64"];
                        }

                        if (cert != null)
                        {
                            // Encoded carriage returns and line breaks are stripped so the Base64
                            // body is one unbroken string before loading.
                            cert = cert.Replace("&#xd;", "");
                            cert = cert.Replace("\n", "");
                            cert = cert.Replace("\r", "");

                            System.Diagnostics.Debug.WriteLine("REUSING, X509:" + cert);

                            // The key is reopened by container name so the loaded certificate is
                            // paired with the private key on the device.
                            var cngProvider = new CngProvider(provider);
                            using (var cngKey = CngKey.Open(containerName, cngProvider, CngKeyOpenOptions.None))
                            using (var rsa = new RSACng(cngKey))
                            {
                                // The loaded certificate is used only inside this block and for
                                // export below; the RSA and key objects are disposed when it ends.
                                certificate = PfxGenerator.LoadCertificateFromPem(cert, rsa, true);
                                }
                            }
                        }
                }
                
                // Gera novo se não tem reuso
                if (cert == null)
                {
                    string restEndpoint = "https://auth.emissor-certificados.example/auth/token";
                    string soapEndpoint = "https://ra.emissor-certificados.example/ra-ws-mobile-axis2/services/CertificateRequest.CertificateRequestHttpSoap11Endpoint/";
                    string restBody = "{\"user\" : \"<USUARIO_SERVICO>\",\"password\" : \"<SENHA_SERVICO>\"}";

                    // Obtains a bearer token for the SOAP call; a failed response aborts the run
                    // through the outer catch.
                    var restClient = new RESTClient("application/json", restEndpoint, restBody);

                    await restClient.SendRequestAsync();

                    System.Diagnostics.Debug.WriteLine("Response REST Success: " + restClient.Success);

                    string token = "";
                    if (restClient.Success)
                    {
                        JObject resposta = JObject.Parse(restClient.ResponseMessage);
                        token = (string)resposta["token"];
                    }
                    else
                    {
                        throw new Exception("Ocorreu um erro durante geração do WS token");
                    }

                    // Opens the key created or recorded above; the same RSA object signs the CSR
                    // and is paired with the returned certificate.
                    var cngProvider = new CngProvider(provider);
                    using (var cngKey = CngKey.Open(containerName, cngProvider, CngKeyOpenOptions.None))
                    using (var rsa = new RSACng(cngKey))
                    {
                        System.Diagnostics.Debug.WriteLine("Par de chaves RSA-2048 instanciada com sucesso");

                        // The subject embeds the ticket, so each request carries its ticket in the
                        // common name.
                        string csr = GenerateCSR(rsa, "CN=Emissora Exemplo: " + ticket + ", OU=Emissora, O=Exemplo, C=BR");

                        this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 40; }));

                        // Token and CSR are saved before the SOAP call, so if it fails or the app
                        // stops, a later run finds the token and tries the reuse path first.
                        infoTicket.token = token;
                        infoTicket.csr = csr;
                        dalTicket.AtualizaTicketToken(infoTicket);

                        string soapAction = "urn:certificateRequestFromWindowsA3";
                        // Ticket and passphrase are XML-escaped; the CSR PEM holds only Base64
                        // characters, dashes and line breaks, none of which need escaping in XML.
                        string soapMessage =
                            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.certificaterequest.ws.integration.mobile.ra.example\">" +
                            "   <soapenv:Header/>" +
                            "     <soapenv:Body>" +
                            "        <ser:certificateRequestFromWindowsA3>" +
                            "            <!--Optional:-->" +
                            "             <ser:ticket>" + System.Security.SecurityElement.Escape(ticket) + "</ser:ticket>" +
                            "              <!--Optional:-->" +
                            "               <ser:passphrase>" + System.Security.SecurityElement.Escape(senha) + "</ser:passphrase>" +
                            "                <!--Optional:-->" +
                            "                 <ser:platform>7</ser:platform>" +
                            "                  <!--Optional:-->" +
                            "                   <ser:certificateRequestFromPSCB64>" + csr + "</ser:certificateRequestFromPSCB64>" +
                            "                    <!--Optional:-->" +
                            "                     <ser:token>" + token + "</ser:token>" +
                            "                   </ser:certificateRequestFromWindowsA3>" +
                            "                 </soapenv:Body>" +
                            "               </soapenv:Envelope>";

                        System.Diagnostics.Debug.WriteLine("Request: " + soapAction);

                        // The SOAP action header is sent with the envelope to the certificate
                        // request endpoint.
                        var soapClient = new SOAPClient(soapEndpoint, soapAction, soapMessage);
                        await soapClient.SendRequestAsync();

                        this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 70; }));

                        System.Diagnostics.Debug.WriteLine("Request Started: " + soapClient.Started.ToString());
                        System.Diagnostics.Debug.WriteLine("Request Done: " + soapClient.Done.ToString());
                        System.Diagnostics.Debug.WriteLine("Request Successful: " + soapClient.Success.ToString());
                        System.Diagnostics.Debug.WriteLine("Error: " + soapClient.Error.ToString());
                        System.Diagnostics.Debug.WriteLine("Response Message: " + soapClient.ResponseMessage);

                        // Three outcomes: a certificate with code 0, a service message, or an
                        // unexpected body; the last two, and a transport failure, reset the bar,
                        // show a dialog and return.
                        if (soapClient.Success)
                        {
                            // Success needs both the zero result code and a certificate element in
                            // the raw response text; the check is a plain substring test, not XML
                            // parsing.
                            if (soapClient.ResponseMessage.Contains("<ax21:code>0</ax21:code>") && soapClient.ResponseMessage.Contains("<ax21:certB64>"))
                            {
                                // GetXmlContent returns the text between the first opening tag and
                                // the following closing tag.
                                cert = GetXmlContent(soapClient.ResponseMessage, "<ax21:certB64>", "</ax21:certB64>");
                                cert = cert.Replace("&#xd;", "");
                                cert = cert.Replace("\n", "");
                                cert = cert.Replace("\r", "");

                                certificate = PfxGenerator.LoadCertificateFromPem(cert, rsa, true);

                                // The issued certificate is stored so the record holds the final
                                // result for this ticket.
                                infoTicket.x509 = cert;
                                dalTicket.AtualizaTicketToken(infoTicket);
                            }
                            else if (soapClient.ResponseMessage.Contains("<ax21:message>"))
                            {
                                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                                // The service's own message text is shown to the user unchanged.
                                string msg = GetXmlContent(soapClient.ResponseMessage, "<ax21:message>", "</ax21:message>");
                                MessageBox.Show("Retornado mensagem: " + msg, "Erro durante emissão", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // Returning inside try still runs finally, so the form hides and
                                // success stays false.
                                return;
                            }
                            else
                            {
                                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                                MessageBox.Show("Ocorreu um erro durante emissão: " + soapClient.ResponseMessage, "Erro durante emissão, cod: E98", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        else
                        {
                            this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                            MessageBox.Show("Ocorreu um erro durante emissão: " + soapClient.ResponseMessage, "Erro durante emissão, cod: E99", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }

                // DER bytes of the certificate alone, without the private key, are what both
                // binding routines write onto the key.
                byte[] certBytes = certificate.Export(X509ContentType.Cert);
                // Associa o certificado
                if (capi)
                {
                    // Errors are logged and rethrown so the outer catch shows them and success is
                    // never set.
                    try { 
                        SetCertificateToKey_CAPI(containerName, providerCapi, PROV_RSA_FULL, certBytes);
                        System.Diagnostics.Debug.WriteLine("Certificado associado via CAPI com sucesso.");
                    } catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine("Erro: " + e.Message);
                        throw;
                    }
                }
                else
                {

                    try
                    {
                        
                        // The CNG path opens the key by the same container name it was created
                        // under on the provider.
                        SetCertificateToKey_CNG(provider, containerName, certificate.Export(X509ContentType.Cert));
                        System.Diagnostics.Debug.WriteLine("Certificado associado via CNG com sucesso.");
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine("Erro: " + e.Message);
                        throw;
                    }
                    
                }

                // Reached only after both issuance and binding succeed.
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 100; }));

                success = true;

                MessageBox.Show("Certificado A3 emitido com sucesso!", "Emissão concluída!", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            catch (Exception ex)
            {

                // Any exception from the network, parsing, key access or binding ends the run here
                // with the bar reset to 0.
                Debug.WriteLine(ex.ToString());
                this.barInstalando.Invoke(new MethodInvoker(() => { barInstalando.Value = 0; }));
                MsgBox.Show(ex.Message, "Erro", MsgBox.Buttons.OK, MsgBox.Icon.Error, MsgBox.AnimateStyle.FadeIn, this.Location);
            }
            finally
            {
                // The form is hidden, not closed, so its success field stays readable.
                this.Hide();
            }
        }


        /// <summary>
        /// Builds a PKCS#10 request signed with SHA-256 and PKCS#1 v1.5 padding by the given key;
        /// the private key never leaves the provider, only the signature is computed there.
        /// </summary>
        private static string GenerateCSR(RSA rsa, string distinguishedName)
        {
            var subject = new X500DistinguishedName(distinguishedName);
            // The distinguished name string is parsed by X500DistinguishedName; a malformed one
            // throws before any signing.
            var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            // Key Usage e Extended Key Usage se necessário
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));

            // Serializa a requisição como DER
            byte[] csrDer = request.CreateSigningRequest();

            // Converte para Base64 PEM
            var csrPem = new StringBuilder();
            // PEM framing around the DER request; the text ends with a line break after the END
            // line.
            csrPem.AppendLine("-----BEGIN CERTIFICATE REQUEST-----");
            // InsertLineBreaks wraps the Base64 at 76 characters per line, so the CSR spans
            // several lines.
            csrPem.AppendLine(Convert.ToBase64String(csrDer, Base64FormattingOptions.InsertLineBreaks));
            csrPem.AppendLine("-----END CERTIFICATE REQUEST-----");

            return csrPem.ToString();
        }

        /// <summary>
        /// Plain text search for the first tagStart and the next tagEnd after it; it does no XML
        /// parsing, ignores namespaces and returns an empty string when tagStart is missing.
        /// </summary>
        internal static string GetXmlContent(string content, string tagStart, string tagEnd)
        {
            string response = "";

            // IndexOf finds only the first occurrence, so repeated elements return the first
            // value.
            int start = content.IndexOf(tagStart);
            if (start >= 0)
            {
                // The end search starts at the opening tag, so a closing tag before it is ignored;
                // with no closing tag the value runs to the end of content.
                int end = content.IndexOf(tagEnd, start);
                if (end == -1)
                    end = content.Length;

                // Example: content "<a>xyz</a>" with tags "<a>" and "</a>" gives start 0 and end
                // 6, so Substring(3, 3) returns "xyz".
                response = content.Substring(start + tagStart.Length, end - start - tagStart.Length);
            }
            return response;
        }
        /// <summary>
        /// Places the form at the bottom-right of the screen it is on when the caller passed a
        /// working area.
        /// </summary>
        private void frmInstalarCertificadoA3_Load(object sender, EventArgs e)
        {
            try
            {
                // The incoming rectangle is only tested against Rectangle.Empty; its value is
                // replaced by the form's actual screen.
                if (workingArea != Rectangle.Empty)
                {

                    workingArea = Screen.GetWorkingArea(this);
                    // The form is inset from the right edge by 1.15 times its width and rests on
                    // the bottom edge; for example a right edge of 1920 and width 400 give x =
                    // 1920 - 460 = 1460.
                    this.Location = new Point(workingArea.Right - (int)(base.Size.Width * 1.15), workingArea.Bottom - base.Size.Height);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                BLL.BLLGlobal.LOG.Error(" Formulário: frmInstalarCertificadoA3 || Método:  frmInstalarCertificadoA3_Load(object sender, EventArgs e) -->  " + ex.Message);
                MsgBox.Show(ex.Message, "Erro", MsgBox.Buttons.OK, MsgBox.Icon.Error, MsgBox.AnimateStyle.FadeIn, this.Location);
            }
        }

        /// <summary>
        /// Starting emission on Shown rather than Load lets the window appear before the first
        /// network or device call.
        /// </summary>
        private void frmInstalarCertificadoA3_Shown(object sender, EventArgs e)
        {
            // The flag keeps a repeated Shown event from starting a second run.
            if (!emitindo)
            {
                emitir();
            }
        }

        #region "raw interop"

        /// <summary>
        /// Owns a CNG provider handle; zero or -1 count as invalid, and release frees it with
        /// NCryptFreeObject, reporting success only on status 0.
        /// </summary>
        private sealed class SafeNCryptProviderHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeNCryptProviderHandle() : base(true) { }

            protected override bool ReleaseHandle()
            {
                return NCryptFreeObject(this.handle) == 0;
            }
        }

        /// <summary>
        /// Owns a CNG key handle, released like the provider handle.
        /// </summary>
        private sealed class SafeNCryptKeyHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
        {
            public IntPtr handle; // seu handle de chave (sem o simbolo &)

            public SafeNCryptKeyHandle() : base(true) { }

            /// <summary>
            /// Uses base.handle, the value set by the interop marshaller, because this class
            /// declares its own public field with the same name.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                return NCryptFreeObject(base.handle) == 0;
            }
        }

        /// <summary>
        /// SafeHandle overload used when creating keys; the IntPtr overload in the CNG region is
        /// used when binding certificates.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenStorageProvider(
            out SafeNCryptProviderHandle phProvider,
            string pszProviderName,
            int dwFlags
        );

        /// <summary>
        /// Creates a key that is not generated until NCryptFinalizeKey; properties must be set in
        /// between.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptCreatePersistedKey(
            SafeNCryptProviderHandle hProvider,
            out SafeNCryptKeyHandle phKey,
            string pszAlgId,
            string pszKeyName,
            int dwLegacyKeySpec,
            int dwFlags
        );

        /// <summary>
        /// Each of these NCrypt calls returns a SECURITY_STATUS where 0 means success.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptSetProperty(
            SafeNCryptKeyHandle hObject,
            string pszProperty,
            byte[] pbInput,
            int cbInput,
            int dwFlags
        );

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFinalizeKey(
            SafeNCryptKeyHandle hKey,
            int dwFlags
        );

        /// <summary>
        /// Takes the raw handle, so it serves both the SafeHandle release methods and the IntPtr
        /// code paths.
        /// </summary>
        [DllImport("ncrypt.dll")]
        private static extern int NCryptFreeObject(
            IntPtr hObject
        );

        /// <summary>
        /// Abre o provedor de armazenamento CNG
        /// </summary>
        private static SafeNCryptProviderHandle OpenProvider(string providerName)
        {
            // Flags 0 opens the named provider normally; a nonzero status is turned into an
            // exception carrying the code.
            SafeNCryptProviderHandle provider;
            int rv = NCryptOpenStorageProvider(out provider, providerName, 0);
            if (rv != 0)
            {
                throw new Exception($"Erro ao abrir o provedor: {rv}");
            }
            return provider;
        }

        /// <summary>
        /// Cria (persistente) uma chave RSA no container informado
        /// </summary>
        private static SafeNCryptKeyHandle CreateKey(SafeNCryptProviderHandle providerHandle, string containerName, int keySize, string keyLabel)
        {
            // The handle comes back unfinalized; any nonzero status throws with the code in the
            // message.
            SafeNCryptKeyHandle keyHandle;

            // Legacy key spec 0 and flags 0 create a per-user CNG key named by containerName on
            // the opened provider.
            int rv = NCryptCreatePersistedKey(
                providerHandle,
                out keyHandle,
                "RSA",
                containerName,
                0,
                0);
            if (rv != 0)
            {
                throw new Exception($"Erro ao criar a chave RSA: {rv}");
            }

            // Define o tamanho da chave (por ex. 2048)
            rv = NCryptSetProperty(keyHandle, "Length", BitConverter.GetBytes(keySize), 4, 0);
            // The length is written as a 4-byte integer from BitConverter, 2048 for the value
            // passed by emitir.
            if (rv != 0)
            {
                throw new Exception($"Erro ao definir o tamanho da chave: {rv}");
            }

            // Define Key usage (KEY_USAGE_SIGNATURE = 2)
            rv = NCryptSetProperty(keyHandle, "Key Usage", BitConverter.GetBytes(2), 4, 0);
            // The key usage value 2 is written the same way as a 4-byte integer.
            if (rv != 0)
            {
                throw new Exception($"Erro ao definir key usage: {rv}");
            }

            // (Opcional) Defina Label ou metadados
            byte[] labelBytes = Encoding.Unicode.GetBytes(keyLabel);
            // The label is UTF-16 bytes with no terminator; a failure here is only logged and
            // creation continues.
            rv = NCryptSetProperty(keyHandle, "Label", labelBytes, labelBytes.Length, 0);
            if (rv != 0)
            {
                Debug.WriteLine("Não foi possível definir um rótulo para a chave");
            }

            // Finaliza (gera) a chave
            rv = NCryptFinalizeKey(keyHandle, 0);
            // Finalization generates the key pair on the device; a failure throws, and the caller
            // never sees a half-created key handle.
            if (rv != 0)
            {
                Debug.WriteLine($"Erro ao finalizar a criação da chave: {rv}");
                throw new Exception($"Erro ao finalizar a criação da chave: {rv}");
            }

            return keyHandle;
        }

        #endregion

        #region CAPI

        #region CAPI
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CRYPT_KEY_PROV_INFO
        {
            public string pwszContainerName;    // Nome ou GUID do contêiner (ex: "Serial9012648449BE939D6F")
            public string pwszProvName;         // Nome do provedor HSM (ex: "CFCA ePass3000 CSP v1.0")
            public uint dwProvType;             // 1 para HSM (RSA Full CSP)
            public uint dwFlags;                // ex: CRYPT_KEY_PROV_INFO_UPDATE
            public uint cProvParam;
            public IntPtr rgProvParam;
            public uint dwKeySpec;              // AT_KEYEXCHANGE ou AT_SIGNATURE
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CryptAcquireContext(out IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CryptGetUserKey(IntPtr hProv, uint dwKeySpec, out IntPtr phUserKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CryptSetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptEnumProviders(uint dwIndex, IntPtr pdwReserved, uint dwFlags, out uint pdwProvType, System.Text.StringBuilder pszProvName, ref uint pcbProvName);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);


        /// <summary>
        /// CryptoAPI constants used by the binding code: AT_KEYEXCHANGE picks the exchange key
        /// pair, KP_CERTIFICATE is the key parameter that holds a certificate, PROV_RSA_FULL is the
        /// provider type.
        /// </summary>
        const int CERT_KEY_PROV_INFO_PROP_ID = 2;
        const uint AT_KEYEXCHANGE = 1;
        const uint KP_CERTIFICATE = 26;
        const uint PROV_RSA_FULL = 1;
        const uint CRYPT_MACHINE_KEYSET = 0x20;
        const uint CRYPT_NEWKEYSET = 0x8;
        const uint CRYPT_DELETEKEYSET = 0x10;
        #endregion

        /// <summary>
        /// Writes DER certificate bytes onto the exchange key of an existing container through
        /// CryptoAPI; each failure releases what was already opened and throws with the Win32 error
        /// code.
        /// </summary>
        private static void SetCertificateToKey_CAPI(string containerName, string providerName, uint providerType, byte[] certDer)
        {
            IntPtr hProv = IntPtr.Zero;
            IntPtr keyHandle = IntPtr.Zero;

            // Flags 0 opens the existing container and does not create one, so the key made
            // earlier through CNG must be visible through this CSP under the same container name.
            if (!CryptAcquireContext(out hProv, containerName, providerName, providerType, 0))
            {
                // The error code is read before any cleanup call, since those calls could
                // overwrite the last Win32 error.
                int err = Marshal.GetLastWin32Error();
                throw new InvalidOperationException($"CryptAcquireContext falhou. Win32 error: 0x{err:X}");
            }
            // Only the exchange key is looked up; a container whose key is under a different key
            // spec fails here.
            if (!CryptGetUserKey(hProv, AT_KEYEXCHANGE, out keyHandle))
            {
                int err = Marshal.GetLastWin32Error();
                // Cleanup runs in reverse order of acquisition: the key handle first, then the
                // provider context.
                CryptReleaseContext(hProv, 0);
                throw new InvalidOperationException($"CryptGetUserKey falhou. Win32 error: 0x{err:X}");
            }

            // Associa certificado como parâmetro da chave
            if (!CryptSetKeyParam(keyHandle, KP_CERTIFICATE, certDer, 0))
            {
                // Captured before CryptDestroyKey and CryptReleaseContext for the same reason as
                // above.
                int err = Marshal.GetLastWin32Error();
                CryptDestroyKey(keyHandle);
                CryptReleaseContext(hProv, 0);
                throw new InvalidOperationException($"CryptSetKeyParam(KP_CERTIFICATE) falhou. Win32 error: 0x{err:X}");
            }

            // Success path releases the same two handles in the same order.
            CryptDestroyKey(keyHandle);
            CryptReleaseContext(hProv, 0);
        }

        /// <summary>
        /// Lista os provedores CryptoAPI (CSP) registrados no Windows.
        /// </summary>
        private static void ListaCapiProviders()
        {
            // Walks provider indexes from 0 upward until the enumeration reports no more items.
            uint dwIndex = 0;

            while (true)
            {
                // First call passes a null buffer so the API fills in the size of the name.
                uint dwNameLen = 0;
                // Primeira chamada para obter o tamanho do nome e tipo do provedor
                if (!CryptEnumProviders(dwIndex, IntPtr.Zero, 0, out uint dwProvType, null, ref dwNameLen))
                {
                    // Error 259 ends the list normally; any other error is logged and also stops
                    // the walk.
                    int err = Marshal.GetLastWin32Error();
                    if (err == 259) // ERROR_NO_MORE_ITEMS
                        break; // fim da lista

                    Debug.WriteLine($"Erro em CryptEnumProviders (index {dwIndex}): 0x{err:X}");
                    break;
                }

                // The reported size is in bytes, which for UTF-16 is twice the character count, so
                // the capacity leaves room for the name.
                var sb = new System.Text.StringBuilder((int)dwNameLen);
                // A failure on the second call is logged and the walk moves on to the next index.
                if (CryptEnumProviders(dwIndex, IntPtr.Zero, 0, out dwProvType, sb, ref dwNameLen))
                {
                    Debug.WriteLine($"{dwIndex,2}: {sb} (Type: {dwProvType})");
                }
                else
                {
                    int err = Marshal.GetLastWin32Error();
                    Debug.WriteLine($"Falha ao ler provider {dwIndex}: 0x{err:X}");
                }

                dwIndex++;
            }
        }

        #endregion

        #region CNG

            /// <summary>
            /// CNG property name under which a smart-card key holds its certificate.
            /// </summary>
            private const string NCRYPT_CERTIFICATE_PROPERTY = "SmartCardKeyCertificate";

        /// <summary>
        /// IntPtr overloads: handles opened through these must be freed by hand with
        /// NCryptFreeObject on every exit path.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenStorageProvider(out IntPtr phProvider, string pszProviderName, int dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenKey(IntPtr hProvider, out IntPtr phKey, string pszKeyName, int legacyKeySpec, int dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput, int cbInput, int dwFlags);

        /// <summary>
        /// Writes DER certificate bytes as a property of an existing CNG key; every failure frees
        /// the handles already opened and throws with the status code.
        /// </summary>
        private static void SetCertificateToKey_CNG(string providerName, string keyName, byte[] certDer)
        {
            IntPtr hProvider = IntPtr.Zero;
            IntPtr hKey = IntPtr.Zero;

            // Nothing is open yet if this fails, so it throws without cleanup.
            int status = NCryptOpenStorageProvider(out hProvider, providerName, 0);
            if (status != 0)
                throw new InvalidOperationException($"NCryptOpenStorageProvider falhou com status 0x{status:X}");

            // Opens the key by the container name it was created under, with legacy key spec 0 and
            // no flags.
            status = NCryptOpenKey(hProvider, out hKey, keyName, 0, 0);
            if (status != 0)
            {
                // Only the provider is open at this point, so only it is freed.
                NCryptFreeObject(hProvider);
                throw new InvalidOperationException($"NCryptOpenKey falhou com status 0x{status:X}");
            }

            // Associa o certificado à chave (como propriedade)
            status = NCryptSetProperty(hKey, NCRYPT_CERTIFICATE_PROPERTY, certDer, certDer.Length, 0);
            // On failure both handles are freed, key before provider, before throwing.
            if (status != 0)
            {
                NCryptFreeObject(hKey);
                NCryptFreeObject(hProvider);
                throw new InvalidOperationException($"NCryptSetProperty({NCRYPT_CERTIFICATE_PROPERTY}) falhou com status 0x{status:X}");
            }

            // Success path frees the key first, then the provider.
            NCryptFreeObject(hKey);
            NCryptFreeObject(hProvider);
        }

        #endregion

        /// <summary>
        /// Standard form disposal: releases the designer container and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size window with the progress bar, two labels and the logo, and wires
        /// Load for positioning and Shown for starting emission.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmInstalarCertificadoA3));
            this.barInstalando = new ProgressBar();
            this.label2 = new Label();
            this.lblInstalandoCertificado = new Label();
            this.pbLogo = new PictureBox();
            ((ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // barInstalando
            // 
            this.barInstalando.Location = new Point(36, 285);
            this.barInstalando.Name = "barInstalando";
            this.barInstalando.Size = new Size(284, 18);
            this.barInstalando.TabIndex = 22;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = SystemColors.AppWorkspace;
            this.label2.Location = new Point(8, 486);
            this.label2.Name = "label2";
            this.label2.Size = new Size(348, 22);
            this.label2.TabIndex = 21;
            this.label2.Text = "Aguarde enquanto a emissão é efetuada";
            this.label2.TextAlign = ContentAlignment.BottomCenter;
            // 
            // lblInstalandoCertificado
            // 
            this.lblInstalandoCertificado.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblInstalandoCertificado.BackColor = Color.Transparent;
            this.lblInstalandoCertificado.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.lblInstalandoCertificado.ForeColor = Color.DimGray;
            this.lblInstalandoCertificado.Location = new Point(12, 312);
            this.lblInstalandoCertificado.Margin = new Padding(4, 0, 4, 0);
            this.lblInstalandoCertificado.Name = "lblInstalandoCertificado";
            this.lblInstalandoCertificado.Size = new Size(342, 19);
            this.lblInstalandoCertificado.TabIndex = 20;
            this.lblInstalandoCertificado.Text = "Emitindo certificado...";
            this.lblInstalandoCertificado.TextAlign = ContentAlignment.BottomCenter;
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.pbLogo.BackColor = Color.Transparent;
            this.pbLogo.Image = VIDaaS_Desktop.Properties.Resources.novovidaaslogo;
            this.pbLogo.InitialImage = null;
            this.pbLogo.Location = new Point(88, 60);
            this.pbLogo.Margin = new Padding(4, 5, 4, 5);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(180, 55);
            this.pbLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbLogo.TabIndex = 19;
            this.pbLogo.TabStop = false;
            // 
            // frmInstalarCertificadoA3
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.White;
            this.ClientSize = new Size(365, 511);
            this.Controls.Add(this.barInstalando);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblInstalandoCertificado);
            this.Controls.Add(this.pbLogo);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInstalarCertificadoA3";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.frmInstalarCertificadoA3_Load);
            this.Shown += new EventHandler(this.frmInstalarCertificadoA3_Shown);
            ((ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
        }
        
    }
  }
