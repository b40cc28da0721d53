/*
 * Builds test certificates with BouncyCastle and returns them as .NET X509Certificate2 objects,
 * since Mono lacks CertificateRequest. Criar passes its arguments to CriarComChave and keeps only
 * the certificate. CriarComChave sets subject, issuer, validity and public key, adds the optional
 * SAN and AIA extensions, and signs with the subject's own private key. It also returns that key
 * as a .NET RSA. Pem wraps a certificate's DER bytes as PEM text for code that parses PEM.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace VIDaaS.Tests.Helpers
{
    /// <summary>Cria certificados de teste (Mono não tem CertificateRequest).</summary>
    public static class CertificadoTeste
    {
        /// <summary>Com valorCpfSan, o nome alternativo ICP-Brasil do CPF (2.16.76.1.3.1); com outroNomeSan, antes dele um outro (2.16.76.1.3.2, nome do responsável).</summary>
        public static X509Certificate2 Criar(string subject, string issuer = "CN=AC VALID TESTE", Asn1Encodable valorCpfSan = null, string outroNomeSan = null)
        {
            // The named argument skips urlAia and chave, so a new key is generated and no AIA
            // extension is added.
            return CriarComChave(subject, issuer, valorCpfSan, outroNomeSan: outroNomeSan).Certificado;
        }

        /// <summary>Certificado e a sua chave (RSA do .NET, nova ou a dada); com urlAia, a extensão Authority Information Access (caIssuers, depois OCSP).</summary>
        public static (X509Certificate2 Certificado, RSA Chave) CriarComChave(string subject, string issuer = "CN=AC VALID TESTE", Asn1Encodable valorCpfSan = null, string urlAia = null, RSA chave = null, string outroNomeSan = null)
        {
            var gerador = new RsaKeyPairGenerator();
            gerador.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
            // A given .NET key becomes a BouncyCastle pair, so the certificate carries exactly
            // that public key. Without one, a new 2048-bit pair is used.
            AsymmetricCipherKeyPair chaves = chave != null ? DotNetUtilities.GetRsaKeyPair(chave) : gerador.GenerateKeyPair();

            var cert = new X509V3CertificateGenerator();
            cert.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            cert.SetSubjectDN(new X509Name(subject));
            cert.SetIssuerDN(new X509Name(issuer));
            // Validity starts one day back, so a small clock difference does not make the
            // certificate not yet valid.
            cert.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cert.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cert.SetPublicKey(chaves.Public);
            if (valorCpfSan != null)
            {
                // The otherName is a sequence of the OID and the value in an explicit [0] tag.
                var outroNome = new GeneralName(GeneralName.OtherName, new DerSequence(new DerObjectIdentifier("2.16.76.1.3.1"), new DerTaggedObject(true, 0, valorCpfSan)));
                // The extension is non-critical. When outroNomeSan is given, its otherName comes
                // first and the CPF entry second.
                cert.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(outroNomeSan == null ? new[] { outroNome }
                    : new[] { new GeneralName(GeneralName.OtherName, new DerSequence(new DerObjectIdentifier("2.16.76.1.3.2"), new DerTaggedObject(true, 0, new DerUtf8String(outroNomeSan)))), outroNome }));
            }
            // AIA lists caIssuers with urlAia first and then a fixed OCSP URI.
            if (urlAia != null)
                cert.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new[] {
                    new AccessDescription(X509ObjectIdentifiers.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, urlAia)),
                    new AccessDescription(X509ObjectIdentifiers.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, "http://ocsp.exemplo.test")) }));
            // The certificate is signed with the subject's own key whatever the issuer name says.
            // The .NET object is rebuilt from the DER bytes, so it has no private key attached.
            var objCertificado = new X509Certificate2(cert.Generate(new Asn1SignatureFactory("SHA256WithRSA", chaves.Private)).GetEncoded());
            // The key is returned separately. Both the generator and the conversion of a given key
            // produce CRT private parameters, which the cast requires.
            return (objCertificado, DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)chaves.Private));
        }

        public static string Pem(X509Certificate2 certificado)
        {
            // InsertLineBreaks splits the Base64 every 76 characters with CRLF, while the markers
            // use LF. A 1000-byte DER gives 1336 characters on 18 lines.
            return "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificado.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----";
        }
    }
}
