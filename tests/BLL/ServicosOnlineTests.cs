/*
 * Runs BLL's online calls end to end against the local server in ServidorTeste: registering the
 * application, asking for key-use authorization by QR code, trading the code for a token cached
 * per certificate, signing with and without a hash algorithm, encrypting, discovering and
 * installing the user's certificate, and publishing an update. xUnit creates the class, and with
 * it a new ServidorTeste, for every test and calls Dispose afterwards. Several tests change
 * BLLGlobal.Instance, which all tests share, and some put the old values back in finally blocks;
 * signatures and ciphertexts are checked with BouncyCastle against the user's own keys.
 */
using BLL;
using INFO;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using VIDaaS.Tests.Helpers;
using Xunit;

namespace VIDaaS.Tests.BLL
{
    public class ServicosOnlineTests : IDisposable
    {
        private readonly ServidorTeste objServidor = new ServidorTeste();

        public void Dispose() => objServidor.Dispose();

        /// <summary>
        /// The user's certificate PEM is read from the server's state files, named after the test
        /// CPF.
        /// </summary>
        private static X509Certificate2 CertificadoUsuario() => new X509Certificate2(Encoding.UTF8.GetBytes(ServidorTeste.ArquivoEstado(ServidorTeste.Cpf + ".crt.pem")));

        [Fact]
        public void Registro_da_aplicacao_guarda_o_client_id()
        {
            // Kept so the finally block can restore the shared settings that registration and the
            // failure case overwrite.
            string strClientId = BLLGlobal.Instance.ClientId, strSecret = BLLGlobal.Instance.ClientSecret, strUrlVidas = BLLGlobal.Instance.UrlVidas;
            try
            {
                // A successful registration replaces ClientId and ClientSecret in BLLGlobal with
                // the values the server issued.
                new BLLAplicacao().BoRegistrarAplicacao().Wait();
                Assert.NotEqual(strClientId, BLLGlobal.Instance.ClientId);
                Assert.False(string.IsNullOrEmpty(BLLGlobal.Instance.ClientSecret));

                // a falha do registro chega a quem o chamou
                BLLGlobal.Instance.UrlVidas = "http://127.0.0.1:1/v0/";
                // The request goes to port 1 of the loopback address and the test expects it to
                // fail; Wait wraps the error in an AggregateException, which shows the failure
                // reaches the caller.
                Assert.Throws<AggregateException>(() => new BLLAplicacao().BoRegistrarAplicacao().Wait());
            }
            finally
            {
                BLLGlobal.Instance.ClientId = strClientId;
                BLLGlobal.Instance.ClientSecret = strSecret;
                BLLGlobal.Instance.UrlVidas = strUrlVidas;
            }
        }

        [Fact]
        public void Autorizacao_da_o_QR_code_e_o_codigo_e_recusa_CPF_desconhecido()
        {
            var objAutorizacao = new BLLAutorizacaoUsoChave();
            var objQrCode = objAutorizacao.BoSolicitarAutorizacaoUsoChavePrivada(ServidorTeste.Cpf, INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, ServidorTeste.Alias, null).Result;

            // Item2 is the QR image and must start with the PNG signature; Item1 is the value the
            // code is polled with below.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, objQrCode.Item2.Take(4).ToArray());
            Assert.Equal(".Net VIDaaS Connect", BLLGlobal.Instance.DescricaoAplicacao);
            // Polling after the QR image was fetched returns a code; an unknown value gives an
            // empty string, not null or an exception.
            Assert.NotEqual("", objAutorizacao.BoVerificarObterCodigoAutorizacao(objQrCode.Item1).Result);
            Assert.Equal("", objAutorizacao.BoVerificarObterCodigoAutorizacao("desconhecido").Result);

            // A CPF the server has no certificate for makes the whole request return null.
            Assert.Null(objAutorizacao.BoSolicitarAutorizacaoUsoChavePrivada("12345678909", INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, ServidorTeste.Alias, null).Result);
        }

        [Fact]
        public void QR_code_de_servidor_fora_da_rede_local_vem_pelo_proxy_manual()
        {
            new DAL.DALProxy().RemoverConfiguracaoProxy();
            new BLLProxy().InserirConfiguracaoProxy(new INFOProxy() { IdProxy = Guid.NewGuid().ToString(), IsProxyManual = true, HTTP = "127.0.0.1", Porta = "5080", NaoUtilizarProxyEnderecos = "intranet.example" });
            string strUrlTrustedServices = BLLGlobal.Instance.UrlTrustedServices;
            BLLGlobal.Instance.UrlTrustedServices = "http://certificado.vidaas.example/"; // alcançável só pelo proxy (o stand-in responde por ele)
            try
            {
                var objQrCode = new BLLAutorizacaoUsoChave().BoSolicitarAutorizacaoUsoChavePrivada(ServidorTeste.Cpf, INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, ServidorTeste.Alias, null).Result;
                Assert.NotNull(objQrCode);
                // Here Item2 holds text, not a PNG: the answer came from whatever listens on the
                // proxy port and names the requested host and path, which shows the request was
                // sent to the proxy with the full URL.
                Assert.StartsWith("Redirect target certificado.vidaas.example/trusted-services/authorizations/qrcodes", Encoding.UTF8.GetString(objQrCode.Item2));
            }
            finally
            {
                BLLGlobal.Instance.UrlTrustedServices = strUrlTrustedServices;
            }
        }

        [Fact]
        public void Token_de_sessao_fica_em_cache_para_o_certificado()
        {
            var objAutorizacao = new BLLAutorizacaoUsoChave();
            // The token obtained with this code is cached under the fingerprint passed to
            // BoObterTokenAutorizacao, here "FP-SESSAO", and read back by
            // ObterTokenAutorizacaoValido.
            var objQrCode = objAutorizacao.BoSolicitarAutorizacaoUsoChavePrivada(ServidorTeste.Cpf, INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, ServidorTeste.Alias, new INFOValidadeToken() { TempoValidade = 300 }).Result;
            string strCodigo = objAutorizacao.BoVerificarObterCodigoAutorizacao(objQrCode.Item1).Result;

            var objBLLToken = new BLLGerenciarTokenAutorizacao();
            var objSolicitacao = objBLLToken.CriarSolicitacaoToken(strCodigo);
            var objToken = objBLLToken.BoObterTokenAutorizacao(objSolicitacao, "FP-SESSAO").Result.ObjInfoTokenAutorizacaoParametro;
            Assert.Equal(objToken.AccessToken, objBLLToken.ObterTokenAutorizacaoValido("FP-SESSAO").AccessToken);
            objBLLToken.RemoverTokenAutorizacao("FP-SESSAO");

            // cada autorização tem o seu code_verifier PKCE
            objAutorizacao.BoSolicitarAutorizacaoUsoChavePrivada(ServidorTeste.Cpf, INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL, ServidorTeste.Alias, null).Wait();
            // The new authorization request produced a new PKCE code_verifier, and
            // CriarSolicitacaoToken takes the latest one, so a token request has to follow the
            // authorization it belongs to.
            Assert.NotEqual(objSolicitacao.CodeVerifier, objBLLToken.CriarSolicitacaoToken(strCodigo).CodeVerifier);
        }

        [Fact]
        public void Assinatura_com_e_sem_algoritmo_de_hash_verificada_com_a_chave_publica()
        {
            byte[] bytHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("documento"));
            // Action 1 signs a hash whose algorithm is named by OID, here that of SHA-256; action
            // 2 below signs the bytes as given.
            var objPipe = new INFONamedPipe() { ACAONamedPipe = 1, ValorBase64 = Convert.ToBase64String(bytHash), HashAlgorithm = "2.16.840.1.101.3.4.2.1", Alias = ServidorTeste.Alias };

            // Each signature call uses the global TokenAcesso, and this token is spent after one
            // signature: the repeated call below returns null, so action 2 needs a fresh token.
            BLLGlobal.Instance.TokenAcesso = ServidorTeste.Autorizar(INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL).AccessToken;
            var objAssinatura = new BLLAssinarDados().Assinar(objPipe, ServidorTeste.Alias).Result;
            byte[] bytAssinatura = Convert.FromBase64String(objAssinatura.ListaAssinaturas[0].RawSignature);
            // VerifyHash checks a PKCS#1 v1.5 signature over the SHA-256 hash with the
            // certificate's public key.
            Assert.True(((RSACryptoServiceProvider)CertificadoUsuario().PublicKey.Key).VerifyHash(bytHash, CryptoConfig.MapNameToOID("SHA256"), bytAssinatura));
            Assert.Contains("raw_signature", objAssinatura.JsonRetornoAPI);
            Assert.Null(new BLLAssinarDados().Assinar(objPipe, ServidorTeste.Alias).Result);

            objPipe.ACAONamedPipe = 2;
            BLLGlobal.Instance.TokenAcesso = ServidorTeste.Autorizar(INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL).AccessToken;
            bytAssinatura = Convert.FromBase64String(new BLLAssinarDados().Assinar(objPipe, ServidorTeste.Alias).Result.ListaAssinaturas[0].RawSignature);
            var objRsa = new Pkcs1Encoding(new RsaEngine());
            objRsa.Init(false, ServidorTeste.ChavePrivadaUsuario().Public);
            // Without a hash algorithm no DigestInfo is wrapped around the data, so undoing the
            // PKCS#1 padding with the public key gives back exactly the 32 hash bytes.
            Assert.Equal(bytHash, objRsa.ProcessBlock(bytAssinatura, 0, bytAssinatura.Length));
        }

        [Fact]
        public void Criptografia_com_a_chave_publica_do_certificado()
        {
            BLLGlobal.Instance.TokenAcesso = ServidorTeste.Autorizar(INFOEnum.TIPO_AUTENTICACAO.ASSINATURA_DIGITAL).AccessToken;
            // Action 3 encrypts with the certificate's public key; the user's private key with
            // PKCS#1 padding turns the result back into "segredo".
            var objPipe = new INFONamedPipe() { ACAONamedPipe = 3, ValorBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("segredo")) };

            var objCifrado = new BLLEncryptDecrypt().EncryptDecrypt(objPipe, ServidorTeste.Alias).Result;
            byte[] bytCifrado = Convert.FromBase64String(objCifrado.Data);
            var objRsa = new Pkcs1Encoding(new RsaEngine());
            objRsa.Init(false, ServidorTeste.ChavePrivadaUsuario().Private);
            Assert.Equal("segredo", Encoding.UTF8.GetString(objRsa.ProcessBlock(bytCifrado, 0, bytCifrado.Length)));
            Assert.Equal(ServidorTeste.Alias, objCifrado.CertificateAlias);
        }

        [Fact]
        public void Certificado_descoberto_instalado_listado_e_removido()
        {
            var objBLLCertificado = new BLLGerenciarCertificado();
            string strToken = ServidorTeste.Autorizar(INFOEnum.TIPO_AUTENTICACAO.INSTALAR_CERTIFICADO).AccessToken;
            // The install authorization's token lets the certificate be discovered; an unknown
            // token gives null.
            var objStatus = objBLLCertificado.BoObterCertificadoDigital(strToken).Result;
            Assert.Null(objBLLCertificado.BoObterCertificadoDigital("token-invalido").Result);

            // Records and installs the discovered certificates; ObterCertificado builds the X509
            // certificate from the returned PEM.
            Assert.True(objBLLCertificado.IsCertificadoGravadoSucesso(objStatus.ListaCertificadoDigital));
            var objCertificado = objBLLCertificado.ObterCertificado(objStatus.ListaCertificadoDigital[0].Certificado);
            try
            {
                Assert.Equal(ServidorTeste.Alias, objStatus.ListaCertificadoDigital[0].Alias);
                Assert.Contains(objBLLCertificado.ListarCertificadosInstalados(), t => t.Item2.Thumbprint == objCertificado.Thumbprint);
                Assert.Equal(objCertificado.Thumbprint, objBLLCertificado.ObterCertificateFingerprintDoAlias(ServidorTeste.Alias));
                Assert.Equal(ServidorTeste.Alias, objBLLCertificado.ObterAliasCertificateDoThumbprint(objCertificado.Thumbprint));
                Assert.Equal(ServidorTeste.Cpf, objBLLCertificado.ObterCPFCNPJDoThumbprint(objCertificado.Thumbprint));

                // um token recusado é retirado do cache do certificado
                new DAL.DALTokenAutorizacao().InserirTokenAutorizacao(new INFOCacheAutorizacaoToken() { CertificateFingerprint = objCertificado.Thumbprint, DataHora = DateTime.Now, TokenAutorizacao = new INFOTokenAutorizacaoParametro() { AccessToken = "recusado", ExpiresIn = "300" } });
                // A cached token the server refuses makes the signature return null and drops that
                // token from the certificate's cache, as the next assertion checks.
                BLLGlobal.Instance.TokenAcesso = "recusado";
                Assert.Null(new BLLAssinarDados().Assinar(new INFONamedPipe() { ACAONamedPipe = 1, ValorBase64 = "AAAA", HashAlgorithm = "SHA256" }, ServidorTeste.Alias).Result);
                Assert.Null(new BLLGerenciarTokenAutorizacao().ObterTokenAutorizacaoValido(objCertificado.Thumbprint));
            }
            finally
            {
                // Removal runs in finally so the installed certificate and its records never
                // outlive the test; afterwards the lookups by thumbprint and alias give
                // string.Empty.
                Assert.True(objBLLCertificado.IsCertificadoRemovidoSucesso(objCertificado));
            }
            Assert.Equal(string.Empty, objBLLCertificado.ObterCPFCNPJDoThumbprint(objCertificado.Thumbprint));
            Assert.Equal(string.Empty, objBLLCertificado.ObterCertificateFingerprintDoAlias(ServidorTeste.Alias));
        }

        [Fact]
        public void Atualizacao_registrada_verificada_baixada_com_hash_e_removida()
        {
            var objBLL = new BLLGerenciarAtualizacaoAutomatica();
            byte[] bytPacote = Encoding.ASCII.GetBytes("PK pacote de teste");
            // Registers version 2.1.0 with the package bytes; the check below finds it under
            // windows.version.
            Assert.True(objBLL.RegistrarVersao(new INFOAtualizacao() { Versao = "2.1.0", ArquivoAtualizacaoBase64 = Convert.ToBase64String(bytPacote) }));
            try
            {
                var objVersao = objBLL.VerificarUltimaVersaoCliente("").windows.version;
                Assert.Equal("2.1.0", objVersao.number);

                // The package comes back when the file name and hash returned by the check are
                // passed back together.
                Assert.Equal(bytPacote, Convert.FromBase64String(objBLL.ObterUltimaVersaoCliente(objVersao.file, objVersao.hash_file).ArquivoAtualizacaoBase64));
                // A hash of zeros that does not match gives null.
                Assert.Null(objBLL.ObterUltimaVersaoCliente(objVersao.file, new string('0', 128)));
            }
            finally
            {
                Assert.True(objBLL.RemoverVersaoAtualizacao());
            }
            // After removal the check has no windows entry.
            Assert.Null(objBLL.VerificarUltimaVersaoCliente("").windows);
        }
    }
}
