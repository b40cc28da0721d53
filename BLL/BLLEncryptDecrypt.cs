/*
 * Encrypts caller data with a certificate's public key through the remote "oauth/encrypt/"
 * endpoint. EncryptDecrypt is the public entry point and forwards only the ENCRYPT action code to
 * the private Encrypt. Encrypt runs the blocking REST call inside Task.Run and posts the alias and
 * base64 data with the bearer token from BLLGlobal.Instance.TokenAcesso. It returns the parsed
 * response with its raw JSON attached, and on a failed response it drops the stored authorization
 * token for the certificate's fingerprint and returns null.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;
using INFO;

namespace BLL
{
    /// <summary>
    /// Classe BLLEncrypt. Responsável por realizar o processo de criptografia de dados através da chave pública do certificado.
    /// </summary>
    public class BLLEncryptDecrypt
    {
        /// <summary>
        /// Método responsável por solicitar a encrypt.
        /// </summary>
        /// <param name="objInfoNamedPipe">Objeto do tipo INFONamedPipe</param>
        /// <param name="alias_certificate">Alias do certificado</param>
        /// <returns></returns>
        public async Task<INFOEncryptParametro> EncryptDecrypt(INFONamedPipe objInfoNamedPipe, string alias_certificate)
        {
            // Any action code other than ENCRYPT leaves this null, and null is returned without
            // calling the service.
            INFOEncryptParametro objEncryptDecryptRetorno = null;

            if (objInfoNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ENCRYPT)
            {
                objEncryptDecryptRetorno = await Encrypt(objInfoNamedPipe, alias_certificate);
            }

            return objEncryptDecryptRetorno;
        }

        /// <summary>
        /// Método responsável por solicitar a encriptação.
        /// </summary>
        /// <param name="objInfoNamedPipe">Objeto do tipo INFONamedPipe.</param>
        /// <param name="alias_certificate">Alias do certificado para uso da chave pública.</param>
        /// <returns>Retorna um string Json</returns>
        private async Task<INFOEncryptParametro> Encrypt(INFONamedPipe objInfoNamedPipe, string alias_certificate)
        {
            INFOEncryptParametro objEncryptRetorno = null;

            try
            {

                // The synchronous Execute runs on a pool thread, and the lambda fills the captured
                // result read after the await.
                await Task.Run(() =>
                {

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLEncrypt() --> Pré envio ao PSC para Encrypt. Alias: " + objInfoNamedPipe.Alias + " Dados: " + objInfoNamedPipe.ValorBase64);

                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    // Passed by ref so the proxy helper can swap in a different client instance.
                    BLLProxy.SetProxyToRestClient(ref client);
                    RestRequest restRequest = new RestRequest("oauth/encrypt/", Method.POST);
                    restRequest.AddHeader("Accept", "application/json");
                    restRequest.AddHeader("Content-type", "application/json");

                    // The token is read at call time and attached to this per-call client only.
                    client.AddDefaultHeader("Authorization",
                    string.Format("Bearer {0}", BLLGlobal.Instance.TokenAcesso));

                    // Only the alias and the base64 payload are sent. The payload is logged in
                    // full when GravaLogCompleto is "Y".
                    INFOEncrypt objInfoEncrypt = new INFOEncrypt
                    {
                        CertificateAlias = alias_certificate,
                        Data = objInfoNamedPipe.ValorBase64,                       
                    };
                    
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLEncrypt() --> JSON enviado ao PSC: " + JsonConvert.SerializeObject(objInfoEncrypt, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                    // Null fields are dropped from the body, and the same settings are used for
                    // the logged JSON above.
                    restRequest.AddParameter("text/json", JsonConvert.SerializeObject(objInfoEncrypt, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }), ParameterType.RequestBody);


                    var response = client.Execute(restRequest);

                    // On failure, a non-empty fingerprint for the alias causes its stored
                    // authorization token to be removed.
                    if (!response.IsSuccessful)
                    {
                        BLLGerenciarCertificado objBLLGerenciarCertificado = new BLLGerenciarCertificado();
                        string fingerprint = objBLLGerenciarCertificado.ObterCertificateFingerprintDoAlias(alias_certificate);

                        if (fingerprint != string.Empty)
                        {
                            BLLGerenciarTokenAutorizacao objBLLGerenciarTokenAutorizacao = new BLLGerenciarTokenAutorizacao();
                            objBLLGerenciarTokenAutorizacao.RemoverTokenAutorizacao(fingerprint);
                        }

                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLEncrypt() --> JSON retornado do PSC: " + response.Content);

                        // Failure is signalled by null, not by an exception.
                        objEncryptRetorno = null;
                    }
                    else
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLEncrypt() --> JSON retornado do PSC: " + response.Content);

                        objEncryptRetorno = JsonConvert.DeserializeObject<INFOEncryptParametro>(response.Content);
                        // The raw response body is kept next to the parsed fields.
                        objEncryptRetorno.JsonRetornoAPI = response.Content;
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from deserialization propagate to the caller.
                throw ex;
            }

            return objEncryptRetorno;
        }
    }
}
