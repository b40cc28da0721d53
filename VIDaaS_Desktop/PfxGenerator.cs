/*
 * Turns a PEM certificate and an RSA key into a password-protected PKCS#12 (PFX) blob that can be
 * written to disk, and separately reads a certificate's CA issuer URL from its Authority
 * Information Access extension. GeneratePfx calls LoadCertificateFromPem to decode the PEM and
 * attach the key, then exports the result. The AIA lookup scans the extensions and passes the raw
 * DER to ParseAiaExtension.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace VIDaaS_Desktop
{

    public class PfxGenerator
    {
        /// <summary>
        /// The returned bytes hold both the certificate and rsaKey's private key, protected by
        /// password.
        /// </summary>
        public static byte[] GeneratePfx(RSA rsaKey, string certificatePem, string password)
        {
            // Cria o certificado completo (com a chave privada)
            X509Certificate2 fullCert = LoadCertificateFromPem(certificatePem, rsaKey,false);

            var pfxBytes = fullCert.Export(X509ContentType.Pfx, password);

            return pfxBytes;
        }

        public static X509Certificate2 LoadCertificateFromPem(string certificatePem, RSA rsaKey, bool ignorePrivateKey)
        {
            // Carrega o certificado (sem chave privada)
            string base64Cert = certificatePem
                .Replace("-----BEGIN CERTIFICATE-----", "")
                .Replace("-----END CERTIFICATE-----", "")
                .Replace("\r", "")
                .Replace("\n", "");

            var certBytes = Convert.FromBase64String(base64Cert);
            // Carrega apenas o certificado do PEM
            var pemCert = new X509Certificate2(certBytes);

            // Only the public moduli are compared; a mismatch is just logged and the method
            // continues.
            if(!rsaKey.ExportParameters(false).Modulus.SequenceEqual(pemCert.GetRSAPublicKey().ExportParameters(false).Modulus))
            {
                System.Diagnostics.Debug.WriteLine("keys dont match 2 ! ***********");
            }

            X509Certificate2 fullCert = pemCert;

            // Associa a chave privada do RSA ao certificado
            if (!ignorePrivateKey)
            {
                fullCert = pemCert.CopyWithPrivateKey(rsaKey);
            }
            return fullCert;
        }

        public static void SavePfxToFile(byte[] pfxBytes, string filePath)
        {
            File.WriteAllBytes(filePath, pfxBytes);
            Console.WriteLine($"Arquivo PFX salvo com sucesso em: {filePath}");
        }

        public static string getCertificateChainFromAia(X509Certificate2 cert)
        {
            string caIssuerUrl = null;
            foreach (var ext in cert.Extensions)
            {
                // If several AIA extensions appear, the last one's URL wins; null when there is
                // none.
                if (ext.Oid?.Value == "1.3.6.1.5.5.7.1.1") // OID da AIA
                {
                    Console.WriteLine(">> AIA encontrada:");
                    caIssuerUrl = ParseAiaExtension(ext.RawData);
                }
            }
            return caIssuerUrl;
        }

        private static string ParseAiaExtension(byte[] rawData)
        {
            string caIssuerUrl = null;
            AsnReader asnReader = new AsnReader(rawData, AsnEncodingRules.DER);
            AsnReader sequence = asnReader.ReadSequence();
            // Context-specific tag 6 is GeneralName's uniformResourceIdentifier choice, so only
            // URI locations are read.
            Asn1Tag ca_issuers_tag = new Asn1Tag(TagClass.ContextSpecific, 6);
            while (sequence.HasData)
            {
                AsnReader innerSeq = sequence.ReadSequence();
                string oid = innerSeq.ReadObjectIdentifier();

                // Verifica se tem URL acessível no campo seguinte
                if (oid == "1.3.6.1.5.5.7.48.2" && innerSeq.PeekTag().HasSameClassAndValue(ca_issuers_tag)) // id-ad-caIssuers
                {
                    caIssuerUrl =  innerSeq.ReadCharacterString(UniversalTagNumber.IA5String, ca_issuers_tag);
                    Console.WriteLine($"OID: {oid}, URL: {caIssuerUrl}");
                }
                else
                {
                    Console.WriteLine($"OID: {oid}");
                }
            }
            return caIssuerUrl;

        }
    }
}
