using DAL;
using System;

namespace BLL
{
    /// <summary>
    /// Classe BLLGerenciarTokenAutorizacao. Responsável por guardar, por certificado, o token de acesso obtido com o código de autorização.
    /// </summary>
    public class BLLGerenciarTokenAutorizacao
    {
        /// <summary>
        /// Remove o token de acesso guardado para o certificado.
        /// </summary>
        /// <param name="pStrCertificateFingerprint">Thumbprint do certificado</param>
        /// <returns>True quando um token foi removido</returns>
        public bool RemoverTokenAutorizacao(string pStrCertificateFingerprint)
        {
            try
            {
                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                    BLLGlobal.LOG.Info(" Classe:  BLLGerenciarTokenAutorizacao --> Método: RemoverTokenAutorizacao --> Fingerprint: " + pStrCertificateFingerprint);

                return new DALTokenAutorizacao().RemoverTokenAutorizacao(pStrCertificateFingerprint);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
