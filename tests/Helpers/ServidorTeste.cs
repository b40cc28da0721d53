using BLL;
using DAL;
using INFO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using System;
using System.IO;
using System.Threading;

namespace VIDaaS.Tests.Helpers
{
    /// <summary>
    /// Ligação dos testes com o stand-in (stubs/Servidor, iniciado por test.sh): o proxy manual gravado aponta para ele,
    /// que responde pelo destino do redirecionamento da autorização.
    /// </summary>
    public class ServidorTeste : IDisposable
    {
        public const string Cpf = "52998224725";
        public const string Alias = "VIDAAS-" + Cpf;

        public ServidorTeste()
        {
            // The old proxy record is removed before the manual one is inserted, so only this
            // configuration applies.
            new DALProxy().RemoverConfiguracaoProxy();
            new BLLProxy().InserirConfiguracaoProxy(new INFOProxy() { IdProxy = Guid.NewGuid().ToString(), IsProxyManual = true, HTTP = "127.0.0.1", Porta = "5080" });
        }

        public void Dispose()
        {
            // Removing the record on Dispose leaves the program without a proxy for later code.
            new DALProxy().RemoverConfiguracaoProxy();
        }

        /// <summary>Autorização completa: QR code, código de autorização e token.</summary>
        public static INFOTokenAutorizacaoParametro Autorizar(INFOEnum.TIPO_AUTENTICACAO tipo, INFOValidadeToken validade = null, string strFingerprint = null)
        {
            // Each async step is blocked on with .Result in order. The QR request's first item
            // feeds the code check, and the code feeds the token request.
            var objQrCode = new BLLAutorizacaoUsoChave().BoSolicitarAutorizacaoUsoChavePrivada(Cpf, tipo, Alias, validade).Result;
            string strCodigo = new BLLAutorizacaoUsoChave().BoVerificarObterCodigoAutorizacao(objQrCode.Item1).Result;
            var objBLLToken = new BLLGerenciarTokenAutorizacao();
            return objBLLToken.BoObterTokenAutorizacao(objBLLToken.CriarSolicitacaoToken(strCodigo), strFingerprint).Result.ObjInfoTokenAutorizacaoParametro;
        }

        /// <summary>Arquivo do estado do stand-in (stubs/Servidor/estado).</summary>
        public static string ArquivoEstado(string strNome)
        {
            string strPasta = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent folder at a time from the output folder until one holds stubs.
            // Trimming '/' stops GetDirectoryName from only stripping a trailing slash.
            while (!Directory.Exists(Path.Combine(strPasta, "stubs")))
                strPasta = Path.GetDirectoryName(strPasta.TrimEnd('/'));
            return File.ReadAllText(Path.Combine(strPasta, "stubs", "Servidor", "estado", strNome));
        }

        public static AsymmetricCipherKeyPair ChavePrivadaUsuario()
        {
            // The PEM must hold a key pair, as the cast requires.
            return (AsymmetricCipherKeyPair)new PemReader(new StringReader(ArquivoEstado(Cpf + ".key.pem"))).ReadObject();
        }
    }
}
