/*
 * Declares the contract for an update manager. It has six lookups that take a version string, or a
 * file name with a hash, and return INFOAtualizacao or AtualizacaoFromBucket. It also has two
 * bool-returning write and remove operations.
 */
namespace BLL.Interfaces
{
    public interface IBLLGerenciarAtualizacaoAutomatica
    {
        INFO.INFOAtualizacao ObterUltimaVersaoServer(string pStrVersao);

        INFO.INFOAtualizacao ObterUltimaVersaoBaseLocalServer(string pStrVersao);

        INFO.INFOAtualizacao VerificarUltimaVersaoServer(string pStrVersao);

        INFO.INFOAtualizacao VerificarUltimaVersaoBaseLocalServer(string pStrVersao);

        /// <summary>
        /// This is the only member keyed by a file name and hash rather than a version string.
        /// </summary>
        INFO.INFOAtualizacao ObterUltimaVersaoCliente(string fileName, string hash_file);

        INFO.AtualizacaoFromBucket VerificarUltimaVersaoCliente(string pStrVersao);

        bool GravarArquivoAtualizaoBaseLocal(INFO.INFOAtualizacao objInfoAtualizacao);

        bool RemoverArquivoAtualizaoBaseLocal();
    }
}
