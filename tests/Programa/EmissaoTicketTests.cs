/*
 * Opens the ticket and A1 issuance forms through InterfaceTeste, reads the dialogs they show, and
 * checks what DALTicket holds afterwards. Tests that can write a ticket remove it by its hash in
 * finally, so reruns start clean.
 */
using DAL;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using VIDaaS.Tests.Helpers;
using VIDaaS_Desktop;
using Xunit;

namespace VIDaaS.Tests.Programa
{
    public class EmissaoTicketTests
    {
        /// <summary>
        /// Reads a private instance field by name, since the form's controls are not public.
        /// </summary>
        private static object Campo(Form frm, string strNome) => frm.GetType().GetField(strNome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);

        /// <summary>
        /// Calls a private click handler with a null sender and empty EventArgs, like a button
        /// press.
        /// </summary>
        private static void Clicar(Form frm, string strMetodo) => frm.GetType().GetMethod(strMetodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, EventArgs.Empty });

        [Fact]
        public void Emissao_A1_gera_o_PFX_guarda_o_registro_e_o_reusa()
        {
            var objDal = new DALTicket();
            try
            {
                // Encerrar(false) does not close the form. It waits up to 60 s for the form to
                // close by itself and returns the dialogs it noted.
                var ui = new InterfaceTeste(() => new frmInstalarCertificadoA1(Rectangle.Empty, "123456789", "emissao?123", false));
                var lstJanelas = ui.Encerrar(false);
                Assert.True(lstJanelas.Any(j => j.Contains("Certificado A1 emitido com sucesso!")), string.Join(" / ", lstJanelas));
                Assert.True(((frmInstalarCertificadoA1)ui.Janela).success, "sem sucesso");

                var objTicket = objDal.ObtemINFOTicket("123456789");
                // The stored PFX must open with the issuance password.
                var objPfx = new X509Certificate2(objTicket.pfx, "emissao?123");
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(objTicket.privKey);
                // The record's XML private key signs, and the PFX public key verifies. This proves
                // both halves belong to the same pair.
                byte[] bytAssinatura = rsa.SignData(new byte[] { 1, 2, 3 }, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                Assert.True(objPfx.GetRSAPublicKey().VerifyData(new byte[] { 1, 2, 3 }, bytAssinatura, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), "chave do registro não é a do certificado");
                // The x509 text and certificateBytes must both equal the PFX certificate's DER.
                Assert.Equal(objPfx.RawData, Convert.FromBase64String(objTicket.x509));
                Assert.Equal(objPfx.RawData, objTicket.certificateBytes);
                Assert.Contains("CN=FULANO DE TAL:52998224725", objPfx.Subject);

                // A second run with the same ticket must reuse the stored key and certificate.
                // Assert.Single then shows no duplicate installed record was added.
                ui = new InterfaceTeste(() => new frmInstalarCertificadoA1(Rectangle.Empty, "123456789", "emissao?123", false));
                ui.Encerrar(false);
                Assert.True(((frmInstalarCertificadoA1)ui.Janela).success);
                var objReusado = objDal.ObtemINFOTicket("123456789");
                Assert.Equal(objTicket.privKey, objReusado.privKey);
                Assert.Equal(objTicket.x509, objReusado.x509);
                Assert.Single(objDal.ListarTicketsInstalados(), t => t.ticketHash == objTicket.ticketHash);
            }
            finally
            {
                objDal.RemoverTicketToken(new INFO.INFOTicket() { ticketHash = DALTicket.calcTicketHash("123456789") });
            }
        }

        [Fact]
        public void Emissao_A1_com_senha_errada_mostra_a_mensagem_do_emissor()
        {
            try
            {
                var ui = new InterfaceTeste(() => new frmInstalarCertificadoA1(Rectangle.Empty, "987654321", "senha-errada", false));
                Assert.Contains(ui.Encerrar(false), j => j.Contains("Retornado mensagem: Ticket ou senha de emissão inválidos"));
                Assert.False(((frmInstalarCertificadoA1)ui.Janela).success);
                // After the refused issuance, the lookup returns a record whose x509 is null.
                Assert.Null(new DALTicket().ObtemINFOTicket("987654321").x509);
            }
            finally
            {
                new DALTicket().RemoverTicketToken(new INFO.INFOTicket() { ticketHash = DALTicket.calcTicketHash("987654321") });
            }
        }

        [Fact]
        public void Ticket_recusa_campos_com_menos_de_6_caracteres()
        {
            var ui = new InterfaceTeste(() => new frmTicket(Rectangle.Empty, false));
            ui.Acionar(f =>
            {
                ((TextBox)Campo(f, "txtTicket")).Text = "12345";
                ((TextBox)Campo(f, "txtSenha")).Text = "emissao123";
                // The 5-character ticket is below the 6-character minimum, while the password is
                // long enough. Only the ticket triggers the message.
                Clicar(f, "btnInstalar_Click");
            });
            Assert.True(InterfaceTeste.Esperar(() => ui.Janelas().Any(j => j.Contains("Campos inválidos"))));
            // Encerrar closes the ticket form, and the list proves the issuance form never opened.
            Assert.DoesNotContain(ui.Encerrar(), j => j.Contains("frmInstalarCertificadoA1"));
        }

        [Fact]
        public void Ticket_A3_sem_leitora_termina_sem_token()
        {
            var ui = new InterfaceTeste(() => new frmTicket(Rectangle.Empty, true));
            // With the A3 flag and no reader, the form reports no token and closes by itself.
            Assert.Contains(ui.Encerrar(false), j => j.Contains("Nenhum token/smartcard encontrado!"));
        }
    }
}
