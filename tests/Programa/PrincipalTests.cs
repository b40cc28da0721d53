/*
 * Opens the main window on the test UI thread and sends it requests through the named pipe. A
 * method is chosen by setting radio buttons and calling the Continue handler through reflection,
 * and the JSON answers are then checked cryptographically. Requisitar coordinates the pipe call,
 * which blocks until the program answers, with the click the window waits for. Each test sets up
 * the proxy to the local server and removes it on Dispose.
 */
using BLL;
using DAL;
using INFO;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VIDaaS.Tests.Helpers;
using VIDaaS_Desktop;
using Xunit;

namespace VIDaaS.Tests.Programa
{
    public class PrincipalTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the proxy is set before and removed after
        /// every test.
        /// </summary>
        private readonly ServidorTeste objServidor = new ServidorTeste();

        public void Dispose() => objServidor.Dispose();

        /// <summary>
        /// dblEsperaDialogos is how long another window stays open before InterfaceTeste closes it
        /// and records its texts. The pipe tests pass 15 s so the dialog opened by Continue stays
        /// that long.
        /// </summary>
        private static InterfaceTeste AbrirPrincipal(double dblEsperaDialogos = 0.4)
        {
            return new InterfaceTeste(() =>
            {
                var frm = new principal();
                // The form is stored in Program's static frmPrincipal field before it is shown.
                PipeTeste.DefinirJanelaPrincipal(frm);
                return frm;
            }, dblEsperaDialogos);
        }

        /// <summary>Marca o método (ou nenhum) e clica em Continuar, como o usuário.</summary>
        private static void Escolher(InterfaceTeste ui, string strRadio)
        {
            ui.Acionar(f =>
            {
                // The radio named by strRadio is checked and the other cleared. Null clears both,
                // the case that raises the alert.
                foreach (string strNome in new[] { "rb_certificadoA1", "rb_certificadoEmNuvem" })
                    ((RadioButton)typeof(principal).GetField(strNome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Checked = strNome == strRadio;
                // Acionar posts this without waiting, so a modal dialog opened by the handler does
                // not block the test thread.
                typeof(principal).GetMethod("Bt_Continuar_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
            });
        }

        /// <summary>Envia a requisição pelo pipe, espera a janela principal recebê-la, escolhe o método e devolve a resposta.</summary>
        private static string Requisitar(InterfaceTeste ui, INFONamedPipe objRequisicao, string strRadio)
        {
            // Enviar blocks until the program writes its answer, so it runs on a pool task while
            // the test goes on to choose the method.
            Task<string> objResposta = Task.Run(() => PipeTeste.Enviar(JsonConvert.SerializeObject(objRequisicao)));
            // Waits up to 30 s for either an early answer or the window holding a request with the
            // same action and Base64 value as sent. Matching both fields tells this request from
            // an earlier one in the same window.
            Assert.True(InterfaceTeste.Esperar(() => objResposta.IsCompleted || (((principal)ui.Janela).NamedPipeRequisicao?.ACAONamedPipe == objRequisicao.ACAONamedPipe
                && ((principal)ui.Janela).NamedPipeRequisicao?.ValorBase64 == objRequisicao.ValorBase64), 30));
            // Continue is clicked only if no answer has arrived yet.
            if (!objResposta.IsCompleted)
                Escolher(ui, strRadio);
            Assert.True(objResposta.Wait(90000));
            // The answer must be a JSON object. On failure the message includes the texts of the
            // dialogs recorded so far.
            Assert.True(objResposta.Result.StartsWith("{"), objResposta.Result + " " + string.Join(" / ", ui.Janelas()));
            return objResposta.Result;
        }

        [Fact]
        public void Continuar_abre_o_alerta_ou_o_dialogo_do_metodo_escolhido()
        {
            var ui = AbrirPrincipal();
            // With no method checked, Continue raises an alert. The count grows by one for each
            // window InterfaceTeste closes.
            Escolher(ui, null);
            Assert.True(InterfaceTeste.Esperar(() => ui.Janelas().Count == 1, 20));
            System.Threading.Thread.Sleep(1000); // o clique termina depois que o alerta fecha
            // Opacity 1 shows the click did not hide the window.
            Assert.Equal(1, ui.Janela.Opacity); // a janela continua à vista para a escolha
            Escolher(ui, "rb_certificadoA1");
            Assert.True(InterfaceTeste.Esperar(() => ui.Janelas().Count == 2, 20));
            Escolher(ui, "rb_certificadoEmNuvem");
            Assert.True(InterfaceTeste.Esperar(() => ui.Janelas().Count == 3, 20));
            var lstJanelas = ui.Encerrar();

            // Each description starts with the form's type name and title, then its texts, as
            // InterfaceTeste builds them.
            Assert.StartsWith("Alerta | VIDaaS | ALERTA | Selecione uma das duas opções", lstJanelas[0]);
            Assert.StartsWith("certificado1 | Assinar no Desktop - A1 | Não há requisição de assinatura para assinar.", lstJanelas[1]);
            Assert.StartsWith("certificadoEmNuvem | Assinar em Nuvem - A3 | Não há requisição de assinatura para assinar.", lstJanelas[2]);
        }

        [Fact]
        public void Requisicao_em_nuvem_pelo_pipe_volta_assinada_e_criptografada()
        {
            var objBLLCertificado = new BLLGerenciarCertificado();
            // Authorizes certificate installation, lists the user's cloud certificates with the
            // token, and stores them locally so the thumbprint can be found.
            var lstCertificados = objBLLCertificado.BoObterCertificadoDigital(ServidorTeste.Autorizar(INFOEnum.TIPO_AUTENTICACAO.INSTALAR_CERTIFICADO).AccessToken).Result.ListaCertificadoDigital;
            objBLLCertificado.IsCertificadoGravadoSucesso(lstCertificados);
            var objCertificado = objBLLCertificado.ObterCertificado(lstCertificados[0].Certificado);
            // A 15 s dialog wait leaves the method dialog open long enough to finish.
            var ui = AbrirPrincipal(15);
            try
            {
                byte[] bytHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("contrato"));
                // Action 1 signs the SHA-256 hash, sent in Base64 with the SHA-256 OID as
                // algorithm. The answer must verify as PKCS#1 v1.5 under the certificate's public
                // key.
                var objAssinatura = JsonConvert.DeserializeObject<INFOAssinaturaParametro>(Requisitar(ui, new INFONamedPipe() { ACAONamedPipe = 1, Thumbprint = objCertificado.Thumbprint, ValorBase64 = Convert.ToBase64String(bytHash), HashAlgorithm = "2.16.840.1.101.3.4.2.1" }, "rb_certificadoEmNuvem"));
                Assert.True(objCertificado.GetRSAPublicKey().VerifyHash(bytHash, Convert.FromBase64String(objAssinatura.ListaAssinaturas[0].RawSignature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                // Action 3 encrypts the bytes. Decrypting with the user's private key from the
                // server state must give the original text back.
                var objCifrado = JsonConvert.DeserializeObject<INFOEncryptParametro>(Requisitar(ui, new INFONamedPipe() { ACAONamedPipe = 3, Thumbprint = objCertificado.Thumbprint, ValorBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("sigilo")) }, "rb_certificadoEmNuvem"));
                var objRsa = new Pkcs1Encoding(new RsaEngine());
                objRsa.Init(false, ServidorTeste.ChavePrivadaUsuario().Private);
                byte[] bytCifrado = Convert.FromBase64String(objCifrado.Data);
                Assert.Equal("sigilo", Encoding.UTF8.GetString(objRsa.ProcessBlock(bytCifrado, 0, bytCifrado.Length)));
            }
            finally
            {
                // The window is closed and the installed certificate removed, so later tests do
                // not find them.
                ui.Encerrar();
                objBLLCertificado.IsCertificadoRemovidoSucesso(objCertificado);
            }
        }

        [Fact]
        public void Requisicao_A1_pelo_pipe_volta_assinada_com_a_chave_do_ticket()
        {
            // A new key and certificate are made. The ticket record holds the private key as XML
            // and the certificate as Base64.
            var (objCertificado, objChave) = CertificadoTeste.CriarComChave("C=BR, O=ICP-Brasil, OU=Certificado A1, CN=FULANO DE TAL:52998224725");
            var objTicket = new INFOTicket() { ticketHash = DALTicket.calcTicketHash("A1-PIPE"), privKey = objChave.ToXmlString(true), x509 = Convert.ToBase64String(objCertificado.RawData) };
            new DALTicket().InserirTicketToken(objTicket);
            using (var objStore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                objStore.Open(OpenFlags.ReadWrite);
                // The store gets the certificate without a private key. The lookup finds the
                // thumbprint there, while signing uses the key from the ticket record.
                objStore.Add(objCertificado);
            }
            var ui = AbrirPrincipal(15);
            try
            {
                byte[] bytHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("contrato"));
                // The lowercase thumbprint and the name SHA256, instead of an OID, exercise both
                // forms of lookup.
                var objAssinatura = JsonConvert.DeserializeObject<INFOAssinaturaParametro>(Requisitar(ui, new INFONamedPipe() { ACAONamedPipe = 1, Thumbprint = objCertificado.Thumbprint.ToLower(), ValorBase64 = Convert.ToBase64String(bytHash), HashAlgorithm = "SHA256" }, "rb_certificadoA1"));
                Assert.True(objCertificado.GetRSAPublicKey().VerifyHash(bytHash, Convert.FromBase64String(objAssinatura.ListaAssinaturas[0].RawSignature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                // NONEwithRSA: PKCS#1 v1.5 sobre os bytes recebidos
                objAssinatura = JsonConvert.DeserializeObject<INFOAssinaturaParametro>(Requisitar(ui, new INFONamedPipe() { ACAONamedPipe = 2, Thumbprint = objCertificado.Thumbprint, ValorBase64 = Convert.ToBase64String(bytHash) }, "rb_certificadoA1"));
                var objRsa = new Pkcs1Encoding(new RsaEngine());
                // Raw RSA with PKCS#1 padding removal recovers what was signed. For action 2 it
                // must equal the hash bytes themselves.
                objRsa.Init(false, Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey(objCertificado.GetRSAPublicKey().ExportParameters(false)));
                byte[] bytAssinatura = Convert.FromBase64String(objAssinatura.ListaAssinaturas[0].RawSignature);
                Assert.Equal(bytHash, objRsa.ProcessBlock(bytAssinatura, 0, bytAssinatura.Length));
            }
            finally
            {
                ui.Encerrar();
                // The ticket record and store entry are removed even if an assertion failed.
                new DALTicket().RemoverTicketToken(objTicket);
                using (var objStore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    objStore.Open(OpenFlags.ReadWrite);
                    objStore.Remove(objCertificado);
                }
            }
        }

        [Fact]
        public void Thumbprint_desconhecido_recebe_a_mensagem_do_programa()
        {
            using (var objStore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                objStore.Open(OpenFlags.ReadWrite); // no Windows o repositório do usuário sempre existe; no Mono, só depois de aberto para escrita
            // An all-zero thumbprint matches no certificate. The answer is plain text, and no
            // window is opened.
            string strJson = JsonConvert.SerializeObject(new INFONamedPipe() { ACAONamedPipe = 1, Thumbprint = "0000000000000000000000000000000000000000", ValorBase64 = "AAAA" });
            // The same message must come back whether the request arrives in one write or in two
            // writes 500 ms apart.
            Assert.Equal("Não foi possível obter o CPF a partir do certificado digital. Tente novamente!", PipeTeste.Enviar(strJson));
            // a requisição que chega em duas leituras é lida inteira
            Assert.Equal("Não foi possível obter o CPF a partir do certificado digital. Tente novamente!", PipeTeste.Enviar(strJson, true));
        }
    }
}
