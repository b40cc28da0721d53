/*
 * Checks the automatic update logic in BLL from three sides: the local store keeps a single latest
 * package, the server side picks the newest zip in a fixed folder and compares it with the
 * caller's version, and a base64 package written to disk is extracted next to the program. objBLL
 * is a field, but xUnit builds a new instance of the class for every test, so no state carries
 * over through it.
 */
using BLL;
using INFO;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace VIDaaS.Tests.BLL
{
    public class AtualizacaoTests
    {
        private readonly BLLGerenciarAtualizacaoAutomatica objBLL = new BLLGerenciarAtualizacaoAutomatica();

        [Fact]
        public void Base_local_guarda_so_a_ultima_atualizacao()
        {
            objBLL.GravarArquivoAtualizaoBaseLocal(new INFOAtualizacao() { Versao = "1.0.0", ArquivoAtualizacaoBase64 = "AAA=" });
            // The second write replaces the first, so only 1.0.1 remains: a request from 1.0.0
            // gets it back, and 1.0.1 counts as the latest while 1.0.0 does not.
            objBLL.GravarArquivoAtualizaoBaseLocal(new INFOAtualizacao() { Versao = "1.0.1", ArquivoAtualizacaoBase64 = "AAA=" });

            Assert.Equal("1.0.1", objBLL.ObterUltimaVersaoBaseLocalServer("1.0.0").Versao);
            Assert.True(objBLL.VerificarUltimaVersaoBaseLocalServer("1.0.1").IsUltimaVersao);
            Assert.False(objBLL.VerificarUltimaVersaoBaseLocalServer("1.0.0").IsUltimaVersao);

            Assert.True(objBLL.RemoverArquivoAtualizaoBaseLocal());
            Assert.Null(objBLL.ObterUltimaVersaoBaseLocalServer("1.0.0"));
            // With nothing stored the lookup returns null, but the version check throws.
            Assert.Throws<Exception>(() => objBLL.VerificarUltimaVersaoBaseLocalServer("1.0.1"));
        }

        [Fact]
        public void Servidor_entrega_o_pacote_mais_novo_da_pasta()
        {
            // Fixed Windows path that the server-side methods below read packages from; the test
            // creates it and deletes it itself.
            string strPasta = @"C:\temp\atualizacao\";
            Directory.CreateDirectory(strPasta);
            try
            {
                File.WriteAllText(Path.Combine(strPasta, "vidaas_versao_1_0_0.zip"), "antigo");
                // The 1.0.0 package is backdated one day, so 1.2.0 is newer both by write time and
                // by its name, whose underscores become the dots of "1.2.0".
                File.SetLastWriteTime(Path.Combine(strPasta, "vidaas_versao_1_0_0.zip"), DateTime.Now.AddDays(-1));
                File.WriteAllText(Path.Combine(strPasta, "vidaas_versao_1_2_0.zip"), "novo");

                var objVerificado = objBLL.VerificarUltimaVersaoServer("1.0.0");
                Assert.Equal("1.2.0", objVerificado.Versao);
                Assert.False(objVerificado.IsUltimaVersao);
                Assert.True(objBLL.VerificarUltimaVersaoServer("1.2.0").IsUltimaVersao);

                // The newer package comes back as base64 of the file content, "novo"; a caller
                // already on 1.2.0 gets no file, and a null version throws.
                Assert.Equal("novo", Encoding.ASCII.GetString(Convert.FromBase64String(objBLL.ObterUltimaVersaoServer("1.0.0").ArquivoAtualizacaoBase64)));
                Assert.Null(objBLL.ObterUltimaVersaoServer("1.2.0").ArquivoAtualizacaoBase64);
                Assert.Throws<Exception>(() => objBLL.ObterUltimaVersaoServer(null));
            }
            finally
            {
                Directory.Delete(strPasta, true);
            }
            // Once the folder is gone the check throws instead of reporting a version.
            Assert.Throws<Exception>(() => objBLL.VerificarUltimaVersaoServer("1.0.0"));
        }

        [Fact]
        public void Pacote_gravado_em_disco_e_descompactado()
        {
            byte[] bytZip;
            using (var ms = new MemoryStream())
            {
                // The archive must be disposed before ms.ToArray, because ZipArchive writes the
                // central directory only on dispose; reading the stream earlier would give an
                // unreadable zip.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("appAtualizacao.txt").Open()))
                    writer.Write("conteudo");
                bytZip = ms.ToArray();
            }

            objBLL.GravarArquivoAtualizacaoDisco(new INFOAtualizacao() { ArquivoAtualizacaoBase64 = Convert.ToBase64String(bytZip) });
            // Extracts the package written to disk into the atualizacao folder under the base
            // directory; a second call in the same state is expected to throw.
            objBLL.IniciarAtualizacaoLocal();

            Assert.Equal("conteudo", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "atualizacao/appAtualizacao.txt"));
            Assert.Throws<Exception>(() => objBLL.IniciarAtualizacaoLocal());
        }
    }
}
