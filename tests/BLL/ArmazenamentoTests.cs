/*
 * Exercises the local persistence behind BLL and DAL without any server: the settings' encryption
 * key and IV, a manual proxy saved and then applied to a RestClient, certificate records looked up
 * by alias and by thumbprint, one token validity per certificate fingerprint, cached access
 * tokens, and tickets stored under a hash. These tests read and write the same stored data the
 * program uses, so each test that writes something removes it again, most of them in a finally
 * block, leaving the store as it was for the next test.
 */
using BLL;
using BLL.Criptografia;
using DAL;
using INFO;
using RestSharp;
using System;
using System.Net;
using VIDaaS.Tests.Helpers;
using Xunit;

namespace VIDaaS.Tests.BLL
{
    public class ArmazenamentoTests
    {
        [Fact]
        public void Criptografia_com_a_chave_das_configuracoes_volta_ao_texto()
        {
            // The round trip only holds when encrypt and decrypt get the same Key and IV; the
            // NotEqual check makes sure the text was really changed and not passed through.
            string strCifrado = Criptografia.EncryptString("usuario.proxy", Criptografia.Key, Criptografia.IV);
            Assert.NotEqual("usuario.proxy", strCifrado);
            Assert.Equal("usuario.proxy", Criptografia.DecryptString(strCifrado, Criptografia.Key, Criptografia.IV));
        }

        [Fact]
        public void Proxy_manual_gravado_e_aplicado_ao_cliente()
        {
            var objDalProxy = new DALProxy();
            // Clears any stored proxy first, so the first SetProxyToRestClient sees no
            // configuration and must leave Proxy null; a row left by another test would make that
            // assertion fail.
            objDalProxy.RemoverConfiguracaoProxy();
            try
            {
                var client = new RestClient("http://127.0.0.1/");
                // Passed by ref, so the method may put a new client in the variable; the
                // assertions read client after each call instead of relying on the first instance.
                BLLProxy.SetProxyToRestClient(ref client);
                Assert.Null(client.Proxy);

                // User and password are stored already encrypted with the settings key, while the
                // assertion on Password below expects the plain "segredo", so applying the proxy
                // has to decrypt the stored value.
                new BLLProxy().InserirConfiguracaoProxy(new INFOProxy()
                {
                    IdProxy = Guid.NewGuid().ToString(),
                    IsProxyManual = true,
                    HTTP = "http://proxy.empresa.example",
                    Porta = "3128",
                    IsAutenticacaoProxy = true,
                    Usuario = Criptografia.EncryptString("fulano", Criptografia.Key, Criptografia.IV),
                    Senha = Criptografia.EncryptString("segredo", Criptografia.Key, Criptografia.IV),
                    NaoUtilizarProxyEnderecos = "localhost;intranet.example"
                });
                Assert.True(new BLLProxy().BuscarConfiguracaoProxy().IsProxyManual);

                BLLProxy.SetProxyToRestClient(ref client);
                var proxy = Assert.IsType<WebProxy>(client.Proxy);
                Assert.Equal(new Uri("http://proxy.empresa.example:3128/"), proxy.Address);
                Assert.Equal("segredo", ((NetworkCredential)proxy.Credentials).Password);
                // The semicolon-separated "localhost;intranet.example" becomes two bypass entries,
                // in the same order.
                Assert.Equal(new[] { "localhost", "intranet.example" }, proxy.BypassList);
            }
            finally
            {
                objDalProxy.RemoverConfiguracaoProxy();
            }
        }

        [Fact]
        public void Certificado_gravado_e_achado_pelo_alias_e_pelo_thumbprint()
        {
            var cert = CertificadoTeste.Criar("O=ICP-Brasil, OU=A3, CN=FULANO:52998224725");
            var objDal = new DALCertificado();
            objDal.InserirCertificado(new INFOCertificado() { Alias = "alias-loja", Certificado = CertificadoTeste.Pem(cert) });
            // The same alias and certificate are inserted twice; the lookups must still give one
            // answer, and the check after the finally block expects no record left for the
            // thumbprint after a single removal, whether or not the second insert added a row.
            objDal.InserirCertificado(new INFOCertificado() { Alias = "alias-loja", Certificado = CertificadoTeste.Pem(cert) });
            try
            {
                var objBLL = new BLLGerenciarCertificado();
                // The alias carries a trailing space and the next line lowercases the thumbprint,
                // so both lookups must ignore those differences; an unknown alias gives
                // string.Empty, not null.
                Assert.Equal(cert.Thumbprint, objBLL.ObterCertificateFingerprintDoAlias("alias-loja "));
                Assert.Equal("alias-loja", objBLL.ObterAliasCertificateDoThumbprint(cert.Thumbprint.ToLower()));
                Assert.Equal(string.Empty, objBLL.ObterCertificateFingerprintDoAlias("outro"));
            }
            finally
            {
                Assert.True(objDal.RemoverCertificado(cert.Thumbprint));
            }
            Assert.Equal(string.Empty, new BLLGerenciarCertificado().ObterAliasCertificateDoThumbprint(cert.Thumbprint));
        }

        [Fact]
        public void Validade_do_token_fica_uma_por_certificado()
        {
            var objBLL = new BLLGerenciarCertificado();
            objBLL.InserirValidadeToken(new INFOValidadeToken() { CertificateFingerprint = "FP-VALIDADE", TempoValidade = 300 });
            // A second insert for the same fingerprint replaces the first: 300 then 43200 leaves a
            // single entry holding 43200.
            objBLL.InserirValidadeToken(new INFOValidadeToken() { CertificateFingerprint = "FP-VALIDADE", TempoValidade = 43200 });

            Assert.Equal(43200, objBLL.ObterValidadeToken("FP-VALIDADE").TempoValidade);
            Assert.Single(objBLL.ListarValidadeToken().FindAll(x => x.CertificateFingerprint == "FP-VALIDADE"));
            Assert.True(objBLL.RemoverValidadeToken("FP-VALIDADE"));
            Assert.Null(objBLL.ObterValidadeToken("FP-VALIDADE"));
        }

        [Fact]
        public void Token_de_acesso_em_cache_e_removido_pelo_certificado()
        {
            new DALTokenAutorizacao().InserirTokenAutorizacao(new INFOCacheAutorizacaoToken()
            {
                CertificateFingerprint = "FP-CACHE",
                DataHora = DateTime.Now,
                TokenAutorizacao = new INFOTokenAutorizacaoParametro() { AccessToken = "token", ExpiresIn = "300" }
            });
            Assert.Equal("token", new DALTokenAutorizacao().ObterTokenAutorizacao("FP-CACHE").TokenAutorizacao.AccessToken);

            Assert.True(new BLLGerenciarTokenAutorizacao().RemoverTokenAutorizacao("FP-CACHE"));
            Assert.Null(new DALTokenAutorizacao().ObterTokenAutorizacao("FP-CACHE"));
            // Removing a token that is no longer cached returns false instead of throwing.
            Assert.False(new BLLGerenciarTokenAutorizacao().RemoverTokenAutorizacao("FP-CACHE"));
        }

        [Fact]
        public void Ticket_achado_pelo_hash_atualizado_e_removido()
        {
            var objDal = new DALTicket();
            // The ticket is stored under calcTicketHash of its text, while ObtemINFOTicket takes
            // the plain text, so the lookup must hash it the same way; "TICKET-2" was never stored
            // and gives null.
            objDal.InserirTicketToken(new INFOTicket() { ticketHash = DALTicket.calcTicketHash("TICKET-1"), token = "t1" });
            Assert.Null(objDal.ObtemINFOTicket("TICKET-2"));

            var objTicket = objDal.ObtemINFOTicket("TICKET-1");
            objTicket.x509 = "certificado";
            objTicket.pfx = new byte[] { 1, 2 };
            // The update has to find the row by the same ticket hash and keep the new x509 value,
            // which the next lookup reads back.
            objDal.AtualizaTicketToken(objTicket);
            Assert.Equal("certificado", objDal.ObtemINFOTicket("TICKET-1").x509);

            objDal.RemoverTicketToken(objTicket);
            Assert.Null(objDal.ObtemINFOTicket("TICKET-1"));
        }
    }
}
