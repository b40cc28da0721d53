using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using VIDaaS.Tests.Helpers;
using VIDaaS_Desktop;
using Xunit;

namespace VIDaaS.Tests.Programa
{
    public class PfxGeneratorTests
    {
        [Fact]
        public void GeneratePfx_junta_o_certificado_PEM_e_a_chave_protegidos_pela_senha()
        {
            var (objCertificado, objChave) = CertificadoTeste.CriarComChave("O=ICP-Brasil, OU=A1, CN=FULANO:52998224725");

            var objPfx = new X509Certificate2(PfxGenerator.GeneratePfx(objChave, CertificadoTeste.Pem(objCertificado), "senha123"), "senha123");

            Assert.True(objPfx.HasPrivateKey);
            Assert.Equal(objCertificado.Thumbprint, objPfx.Thumbprint);
            byte[] bytAssinatura = objPfx.GetRSAPrivateKey().SignData(new byte[] { 1, 2, 3 }, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.True(objCertificado.GetRSAPublicKey().VerifyData(new byte[] { 1, 2, 3 }, bytAssinatura, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.ThrowsAny<CryptographicException>(() => new X509Certificate2(PfxGenerator.GeneratePfx(objChave, CertificadoTeste.Pem(objCertificado), "senha123"), "outra"));
        }

        [Fact]
        public void LoadCertificateFromPem_com_chave_de_outro_certificado_ignorando_a_chave_devolve_so_o_certificado()
        {
            var objCertificado = CertificadoTeste.Criar("CN=FULANO:52998224725");
            var objOutraChave = CertificadoTeste.CriarComChave("CN=OUTRO").Chave;

            var objCarregado = PfxGenerator.LoadCertificateFromPem(CertificadoTeste.Pem(objCertificado).Replace("\n", "\r\n"), objOutraChave, true);

            Assert.Equal(objCertificado.Thumbprint, objCarregado.Thumbprint);
            Assert.False(objCarregado.HasPrivateKey);
        }

        [Fact]
        public void getCertificateChainFromAia_le_a_URL_do_emissor()
        {
            var objComAia = CertificadoTeste.CriarComChave("CN=FULANO", urlAia: "http://ac.example/ac-valid.p7b").Certificado;

            Assert.Equal("http://ac.example/ac-valid.p7b", PfxGenerator.getCertificateChainFromAia(objComAia));
            Assert.Null(PfxGenerator.getCertificateChainFromAia(CertificadoTeste.Criar("CN=FULANO")));
        }
    }
}
