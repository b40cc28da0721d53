/*
 * Tests three static PfxGenerator helpers on certificates made by CertificadoTeste. The first
 * builds a password-protected PFX from an RSA key and a PEM certificate. The second loads a PEM
 * certificate while ignoring a supplied key. The third reads the caIssuers URL out of the AIA
 * extension.
 */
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
        /// <summary>Chave fixa que o PFX do Mono guarda inteira (o Mono 6.8 perde no PFX a chave cujo expoente privado começa por um byte zero).</summary>
        private const string strChaveFixa = "<RSAKeyValue><Modulus>h5Jb/C3Q2+rubS5HomDNwEo7g/0Vx9lUyWF3p75gbnnAVO2IgHjQwsZwNkIB6pqZWsOGr4nfMR6wOKMo6i4lfBcL01oAk96AG8ZyHwDVmx+J1wxC+NyngomSUkcuZ9xdA3xmK8KSb4boY2aS6aR9ywY1L4CMQpNA9Kmud5MsxAsgMSFc9StDRzisHuL0YR6405LU1j0wuYgx4TvJoi0T2VEHiyweS+HYIhksfzw5QGV6x1taKArs5vudiZDi216IN8JT/YHx00O2YVTW1aQBR1uNQFB2zXzuYVE+7UD2Y8Wx4Kzo6D2JTttRTlWmsffb0lU3P/f+vp7Lx2SoYA4ntw==</Modulus><Exponent>AQAB</Exponent><P>ygJI1Y7ianVH9SbEqyDP0t8I88UW9SyPysTnStb8WJ6aLQRdYA7xehSn6jhXWKZWOZ6WeIK1MDhEhsuBvAd1JQ3MpfdESxttTRepHNpWooj9MknMfUIqJ6FAPPR1+a8LVCmlRA+xsWs3jzHoDJcgx1EGAGL7U/O7yaBfr3LXADM=</P><Q>q85amsFRI9YvI0kGsH/Fmlw8GbP4dJfZCQXXmvHFpDVXloY0ubFtlDkqgJ8K6m6KciWncKGA6BB04tvpTdPBkwn/eSDw5DraZH/NaE4BssFHznDInKMyqR9A73FVwe3Q68j5QnE16mdp/5TZspFBjQPsBabuh5eeR0ystMQWpm0=</Q><DP>EFiE+jrYmVKqIu0jJtG930tK1ybQh8A2Vmr+aDDjNGyI/zGGOLqc0YsQV0R91N+IxJrPhCrXbHJxIRMgiU11Li1irN9IOGecvYs3lO0Z64b4LfSIxm3vKUvD/equDSkb2pCQHeTDNR7+3Ohl5XbpIReuS6O2wIFNZbBDbdf2C78=</DP><DQ>qW5Urh+NnHDihcLDxRYM0sC5SIPSt3D0ydAoI5bhWaJ9YWWy45oVvcJupu+xvSYMhKubqBit3q40B3HmcCkv0olel58j0YA01j2vXXjoddfkr7NMNCVBlcXLrRcxApI8ofrNzneFO0iHIVUzJ8XWRnIitiQ9Qh0FK71y6MYkrDU=</DQ><InverseQ>qL3diALWVgbug2+fRpZYVqZ8OWcs1kNAXAwuhVgtyzLjEbQFcUSyY33WvkAez96oy5DfE71eyQySykeDdFCU8b9g74nBJXk3GkHnLML6peCvx9FXH7DY3q6TfYNdGSZN6tUw947imxRXb6o3XsxDehRg6w9/BiloC46CTk/gmRo=</InverseQ><D>KgdAhvw5HIRHaAeJ45f5ERyyOKfUAcGpXEjgDFujj3wlGO8Oey15InjcPqXV7EIDOrUU4wRt8c9euCA0xeyKaF7IprvnI/A9bN7ncB8VGWL8m3NMq9PUBk7Z0rIIe+A/4Z3GGtjWBsce8fnRn6cD7FW/VTuXv+fgojicQquYnCmW7RT8sOOt8sI/I2/ARigKDGxIWuWfIUyZIYWUKUneuCahcUJOGGXyZeGNlZinjTQ97OxKpfJr+6fwZ7JuBHNTPSVZnqBeRtrmLSLD1WJ5Lhu4cpj0I24ZYUpABEhecV3bmP5SmVB1MCbD3L4IcImvmDqQ/f4CAZnUB26HquxNuQ==</D></RSAKeyValue>";

        [Fact]
        public void GeneratePfx_junta_o_certificado_PEM_e_a_chave_protegidos_pela_senha()
        {
            // The certificate below is built on this fixed key, so the PFX must pair this same key
            // with its certificate.
            var objChave = new RSACryptoServiceProvider();
            objChave.FromXmlString(strChaveFixa);
            // The chave argument makes the certificate carry the fixed key's public half.
            var objCertificado = CertificadoTeste.CriarComChave("O=ICP-Brasil, OU=A1, CN=FULANO:52998224725", chave: objChave).Certificado;

            // Opening with the same password must succeed and yield a certificate with a private
            // key.
            var objPfx = new X509Certificate2(PfxGenerator.GeneratePfx(objChave, CertificadoTeste.Pem(objCertificado), "senha123"), "senha123");

            Assert.True(objPfx.HasPrivateKey);
            // Equal thumbprints mean the PFX holds the same DER certificate.
            Assert.Equal(objCertificado.Thumbprint, objPfx.Thumbprint);
            // The PFX private key signs, and the original certificate's public key verifies. This
            // shows the key inside the PFX is intact.
            byte[] bytAssinatura = objPfx.GetRSAPrivateKey().SignData(new byte[] { 1, 2, 3 }, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.True(objCertificado.GetRSAPublicKey().VerifyData(new byte[] { 1, 2, 3 }, bytAssinatura, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // A wrong password must fail. ThrowsAny also accepts subclasses of
            // CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => new X509Certificate2(PfxGenerator.GeneratePfx(objChave, CertificadoTeste.Pem(objCertificado), "senha123"), "outra"));
        }

        [Fact]
        public void LoadCertificateFromPem_com_chave_de_outro_certificado_ignorando_a_chave_devolve_so_o_certificado()
        {
            var objCertificado = CertificadoTeste.Criar("CN=FULANO:52998224725");
            // The key comes from a different certificate, so it does not match objCertificado.
            var objOutraChave = CertificadoTeste.CriarComChave("CN=OUTRO").Chave;

            // Each LF becomes CRLF, so the loader meets carriage returns in the PEM. The true
            // argument asks it to ignore the supplied key.
            var objCarregado = PfxGenerator.LoadCertificateFromPem(CertificadoTeste.Pem(objCertificado).Replace("\n", "\r\n"), objOutraChave, true);

            Assert.Equal(objCertificado.Thumbprint, objCarregado.Thumbprint);
            // The mismatched key is not attached, so the result carries no private key.
            Assert.False(objCarregado.HasPrivateKey);
        }

        [Fact]
        public void getCertificateChainFromAia_le_a_URL_do_emissor_e_nao_a_do_OCSP()
        {
            // The AIA extension lists the caIssuers URL first and the fixed OCSP URL second.
            var objComAia = CertificadoTeste.CriarComChave("CN=FULANO", urlAia: "http://ac.exemplo.test/cadeia.p7b").Certificado;

            // The helper must return the caIssuers entry, not the OCSP one.
            Assert.Equal("http://ac.exemplo.test/cadeia.p7b", PfxGenerator.getCertificateChainFromAia(objComAia));
            // Without an AIA extension the result is null.
            Assert.Null(PfxGenerator.getCertificateChainFromAia(CertificadoTeste.Criar("CN=FULANO")));
        }
    }
}
