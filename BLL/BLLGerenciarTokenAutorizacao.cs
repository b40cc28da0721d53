using DAL;
using INFO;
using INFO.ViewModel;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace BLL
{
    /// <summary>
    /// Classe BLLGerenciarTokenAutorizacao. Responsável por trocar o código de autorização pelo token de acesso e guardá-lo por certificado.
    /// </summary>
    public class BLLGerenciarTokenAutorizacao
    {
        /// <summary>
        /// Monta a solicitação do token para o código de autorização, com o code_verifier do desafio PKCE enviado na autorização.
        /// </summary>
        /// <param name="codigoAutorizacao">Código de autorização obtido em BoVerificarObterCodigoAutorizacao</param>
        public INFOTokenAutorizacao CriarSolicitacaoToken(string codigoAutorizacao)
        {
            // These fields must match the authorization request. The code_verifier is checked
            // against the PKCE challenge sent there, and redirect_uri must equal the one used
            // there, or the token endpoint rejects the code.
            return new INFOTokenAutorizacao()
            {
                GrantType = "authorization_code",
                ClientId = BLLGlobal.Instance.ClientId,
                ClientSecret = BLLGlobal.Instance.ClientSecret,
                CodigoAutorizacao = codigoAutorizacao,
                RedirectUri = "http://www.empresa.example",
                CodeVerifier = BLLGlobal.Instance.CodeVerifier
            };
        }

        /// <summary>
        /// Troca o código de autorização pelo token de acesso. Um token de sessão (signature_session) fica guardado para o certificado até expirar.
        /// </summary>
        /// <param name="objInfoTokenAutorizacao">Solicitação do token</param>
        /// <param name="pStrCertificateFingerprint">Thumbprint do certificado autorizado</param>
        /// <returns>A solicitação e a resposta da API (access_token, ou error e error_description)</returns>
        public async Task<ViewModelTokenAutorizacaoParametro> BoObterTokenAutorizacao(INFOTokenAutorizacao objInfoTokenAutorizacao, string pStrCertificateFingerprint)
        {
            // ObjInfoTokenAutorizacaoParametro is set only once a non-empty response body arrives.
            ViewModelTokenAutorizacaoParametro objRetorno = new ViewModelTokenAutorizacaoParametro() { ObjInfoTokenAutorizacao = objInfoTokenAutorizacao };

            // The blocking Execute runs on a thread-pool thread. An exception thrown inside comes
            // out of the await to the caller, and objRetorno is then not returned.
            await Task.Run(() =>
            {
                try
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLGerenciarTokenAutorizacao --> Método: BoObterTokenAutorizacao --> Preparando envio ao Endpoint.");

                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    BLLProxy.SetProxyToRestClient(ref client);
                    // Parameters on a POST with no body are sent as form fields
                    // (application/x-www-form-urlencoded), which is the form an OAuth token
                    // endpoint reads.
                    RestRequest restRequest = new RestRequest("oauth/token", Method.POST);
                    restRequest.AddHeader("Accept", "application/json");
                    restRequest.AddParameter("grant_type", objInfoTokenAutorizacao.GrantType);
                    restRequest.AddParameter("client_id", objInfoTokenAutorizacao.ClientId);
                    restRequest.AddParameter("client_secret", objInfoTokenAutorizacao.ClientSecret);
                    restRequest.AddParameter("code", objInfoTokenAutorizacao.CodigoAutorizacao);
                    restRequest.AddParameter("redirect_uri", objInfoTokenAutorizacao.RedirectUri);
                    restRequest.AddParameter("code_verifier", objInfoTokenAutorizacao.CodeVerifier);

                    // Execute does not throw on HTTP or transport errors. They show up in
                    // StatusCode, IsSuccessful and ErrorMessage instead.
                    var response = client.Execute(restRequest);

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLGerenciarTokenAutorizacao --> Método: BoObterTokenAutorizacao --> Retorno do Endpoint " + response.StatusCode + ".");

                    // An empty body is treated as failure, and ErrorMessage carries the transport
                    // cause when there is one.
                    if (string.IsNullOrEmpty(response.Content))
                        throw new InvalidOperationException("Não foi possível obter o token de acesso. " + response.ErrorMessage);

                    // Error bodies are parsed as well, so the caller reads error and
                    // error_description from the same object as access_token.
                    objRetorno.ObjInfoTokenAutorizacaoParametro = JsonConvert.DeserializeObject<INFOTokenAutorizacaoParametro>(response.Content);

                    // Only a successful response with scope signature_session is cached. Other
                    // scopes and error responses are returned but never stored.
                    if (response.IsSuccessful && objRetorno.ObjInfoTokenAutorizacaoParametro.Scope == "signature_session")
                    {
                        // DataHora marks when validity starts. ObterTokenAutorizacaoValido adds
                        // ExpiresIn seconds to it, and both sides use local time.
                        new DALTokenAutorizacao().InserirTokenAutorizacao(new INFOCacheAutorizacaoToken()
                        {
                            CertificateFingerprint = pStrCertificateFingerprint,
                            TokenAutorizacao = objRetorno.ObjInfoTokenAutorizacaoParametro,
                            DataHora = DateTime.Now
                        });
                    }
                }
                catch (Exception ex)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Error(" Classe:  BLLGerenciarTokenAutorizacao --> Método: BoObterTokenAutorizacao --> Erro: " + ex.Message);
                    throw ex;
                }
            });

            return objRetorno;
        }

        /// <summary>
        /// Token de sessão guardado para o certificado, enquanto não expira.
        /// </summary>
        /// <param name="pStrCertificateFingerprint">Thumbprint do certificado</param>
        /// <returns>O token ou null</returns>
        public INFOTokenAutorizacaoParametro ObterTokenAutorizacaoValido(string pStrCertificateFingerprint)
        {
            try
            {
                INFOCacheAutorizacaoToken objCache = new DALTokenAutorizacao().ObterTokenAutorizacao(pStrCertificateFingerprint);

                if (objCache == null || objCache.TokenAutorizacao == null)
                    return null;

                // Example: a token stored at 10:00:00 with ExpiresIn 3600 expires at 11:00:00, and
                // at exactly 11:00:00 it already counts as expired. The expired entry is deleted,
                // so the next lookup finds nothing.
                if (objCache.DataHora.AddSeconds(Convert.ToDouble(objCache.TokenAutorizacao.ExpiresIn)) <= DateTime.Now)
                {
                    RemoverTokenAutorizacao(pStrCertificateFingerprint);
                    return null;
                }

                return objCache.TokenAutorizacao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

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

                // The result comes straight from the DAL, so false means nothing was removed for
                // that fingerprint.
                return new DALTokenAutorizacao().RemoverTokenAutorizacao(pStrCertificateFingerprint);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
