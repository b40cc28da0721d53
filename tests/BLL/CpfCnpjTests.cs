/*
 * Tests how BLLGerenciarCertificado validates and formats CPF and CNPJ numbers and finds the
 * holder's number and name in a certificate, from a CN written as NAME:NUMBER or else from the
 * ICP-Brasil entry in the subject alternative names. The certificates come from CertificadoTeste,
 * which can add that entry as an octet string or as a UTF-8 string, and can put another name ahead
 * of it.
 */
using BLL;
using Org.BouncyCastle.Asn1;
using System;
using System.Text;
using VIDaaS.Tests.Helpers;
using Xunit;

namespace VIDaaS.Tests.BLL
{
    public class CpfCnpjTests
    {
        private readonly BLLGerenciarCertificado objBLL = new BLLGerenciarCertificado();

        [Fact]
        public void ValidarCpfCnpj_aceita_digitos_corretos_e_recusa_os_demais()
        {
            // Dots, dashes and the slash are ignored; 11 digits are checked as a CPF, 14 as a
            // CNPJ. For 529.982.247-25 the standard CPF rule gives 295 × 10 mod 11 = 2 and 347 ×
            // 10 mod 11 = 5, the last two digits.
            Assert.True(BLLGerenciarCertificado.ValidarCpfCnpj("529.982.247-25"));
            Assert.True(BLLGerenciarCertificado.ValidarCpfCnpj("11.222.333/0001-81"));
            Assert.False(BLLGerenciarCertificado.ValidarCpfCnpj("52998224724"));
            Assert.False(BLLGerenciarCertificado.ValidarCpfCnpj("11222333000182"));
            // 11111111111 passes the digit arithmetic (both check digits work out to 1), so it is
            // refused by something other than the check digits.
            Assert.False(BLLGerenciarCertificado.ValidarCpfCnpj("11111111111"));
            // Ten digits fit neither length, and a blank string is refused.
            Assert.False(BLLGerenciarCertificado.ValidarCpfCnpj("5299822472"));
            Assert.False(BLLGerenciarCertificado.ValidarCpfCnpj(" "));
        }

        [Fact]
        public void FormatarCPFCNPJ_formata_por_tamanho_e_recusa_outro_tamanho()
        {
            Assert.Equal("529.982.247-25", objBLL.FormatarCPFCNPJ("52998224725"));
            Assert.Equal("11.222.333/0001-81", objBLL.FormatarCPFCNPJ("11222333000181"));
            // A length that is neither 11 nor 14, here 3, throws.
            Assert.Throws<Exception>(() => objBLL.FormatarCPFCNPJ("123"));
        }

        [Fact]
        public void Cpf_e_nome_vem_do_CN_do_subject()
        {
            var cert = CertificadoTeste.Criar("O=ICP-Brasil, OU=A3, CN=FULANO DE TAL:52998224725");
            // The number is the part of the CN after the colon and the name the part before it.
            Assert.Equal("52998224725", objBLL.ObterCPFCNPJDoCertificate(cert));
            Assert.Equal("FULANO DE TAL", objBLL.ObterNomeDoSubjectCertificado(cert.Subject));
        }

        [Fact]
        public void Cpf_vem_do_SAN_ICP_Brasil_nas_duas_codificacoes()
        {
            // Value of the CPF entry: eight characters, then the 11-digit CPF, then more digits;
            // the CPF is the 11 characters after the first eight, while ExtrairCpfViaSAN returns
            // the whole value.
            string strValor = "01011980" + "52998224725" + "00000000000000000000000";
            var certOctetos = CertificadoTeste.Criar("OU=A1, CN=FULANO DE TAL:SEM CPF", valorCpfSan: new DerOctetString(Encoding.ASCII.GetBytes(strValor)));
            var certUtf8 = CertificadoTeste.Criar("OU=A1, CN=FULANO DE TAL:SEM CPF", valorCpfSan: new DerUtf8String(strValor));

            Assert.Equal(strValor, BLLGerenciarCertificado.ExtrairCpfViaSAN(certOctetos));
            Assert.Equal("52998224725", objBLL.ObterCPFCNPJDoCertificate(certOctetos));
            Assert.Equal("52998224725", objBLL.ObterCPFCNPJDoCertificate(certUtf8));
            // A certificate without alternative names gives null.
            Assert.Null(BLLGerenciarCertificado.ExtrairCpfViaSAN(CertificadoTeste.Criar("CN=SEM SAN")));

            // outro nome alternativo antes do CPF, como nos certificados de empresa
            Assert.Equal(strValor, BLLGerenciarCertificado.ExtrairCpfViaSAN(CertificadoTeste.Criar("OU=A1, CN=EMPRESA:SEM CPF", valorCpfSan: new DerOctetString(Encoding.ASCII.GetBytes(strValor)), outroNomeSan: "FULANO DE TAL")));
            // CN sem ":" (o CPF só nos nomes alternativos)
            Assert.Equal("52998224725", objBLL.ObterCPFCNPJDoCertificate(CertificadoTeste.Criar("OU=A1, CN=FULANO DE TAL", valorCpfSan: new DerUtf8String(strValor))));
            // With no colon in the CN and only a subject string to read, no number is found and
            // string.Empty comes back.
            Assert.Equal(string.Empty, objBLL.ObterCPFCNPJDoSubjectCertificado("CN=FULANO DE TAL, OU=A1"));
        }
    }
}
