// STAND-IN certificate authority of the VIDaaS stand-in: makes the users' cloud keys and certificates
// (CN "NAME:CPF", "A3" in the subject, an issuer containing VALID) and keeps them, as PEM, in its state folder
// (<document>.crt.pem is the public side a test can read).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Servidor
{
    public class AutoridadeCertificadora
    {
        private readonly string strPasta;
        private readonly X509Certificate2 objCertificadoAc;
        private readonly RSA objChaveAc;

        public AutoridadeCertificadora(string strPasta)
        {
            this.strPasta = strPasta;
            Directory.CreateDirectory(strPasta);
            (objCertificadoAc, objChaveAc) = Carregar("ac", () =>
            {
                var objChave = RSA.Create(2048);
                var objRequisicao = new CertificateRequest("CN=AC VALID STAND-IN, O=ICP-Brasil, C=BR", objChave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                objRequisicao.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                return (objRequisicao.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)), objChave);
            });
        }

        /// <summary>The cloud certificate and key of a user, made on first use.</summary>
        public (X509Certificate2 Certificado, RSA Chave) CertificadoUsuario(string strDocumento, string strNome)
        {
            return Carregar(strDocumento, () =>
            {
                var objChave = RSA.Create(2048);
                var objRequisicao = new CertificateRequest($"CN={strNome}:{strDocumento}, OU=Certificado em nuvem A3, O=ICP-Brasil, C=BR", objChave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return (Emitir(objRequisicao), objChave);
            });
        }

        /// <summary>Issues a certificate for a request, signed by this authority.</summary>
        public X509Certificate2 Emitir(CertificateRequest objRequisicao)
        {
            byte[] bytSerial = RandomNumberGenerator.GetBytes(12);
            bytSerial[0] &= 0x7F;
            return objRequisicao.Create(objCertificadoAc, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), bytSerial);
        }

        private (X509Certificate2, RSA) Carregar(string strNome, Func<(X509Certificate2, RSA)> criar)
        {
            lock (this)
            {
                string strCert = Path.Combine(strPasta, strNome + ".crt.pem"), strChave = Path.Combine(strPasta, strNome + ".key.pem");
                if (!File.Exists(strCert))
                {
                    var (objCert, objChave) = criar();
                    File.WriteAllText(strChave, objChave.ExportRSAPrivateKeyPem());
                    File.WriteAllText(strCert, objCert.ExportCertificatePem());
                }
                var objCertificado = X509Certificate2.CreateFromPem(File.ReadAllText(strCert), File.ReadAllText(strChave));
                return (objCertificado, objCertificado.GetRSAPrivateKey());
            }
        }
    }
}
