/*
 * Asks the remote service to sign a base64 hash with the private key behind a certificate alias,
 * picking one of two endpoints from the action code in the INFONamedPipe message. Assinar
 * dispatches ASSINATURA_DIGITAL to AssinarComCryptoAlg, which posts to "oauth/signature/" and
 * includes HashAlgorithm. It dispatches ASSINATURA_DIGITAL_SEM_HASH_CRYPTO_ALG to
 * AssinarSemCryptoAlg, which posts to the without-hashing endpoint and does not set HashAlgorithm.
 * Both build a one-item hash list, authenticate with the bearer token in
 * BLLGlobal.Instance.TokenAcesso, and return the parsed response with its raw JSON attached, or
 * null on a failed response. A failure on the first path also removes the stored authorization
 * token for the certificate's fingerprint.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using INFO;

namespace BLL
{
    /// <summary>
    /// Classe BLLAssinarDados. Responsável por realizar o processo de assinatura digital com a chave privada do certificado autorizado.
    /// </summary>
    public class BLLAssinarDados
    {
        /// <summary>
        /// Método responsável por solicitar a assinatura digital.
        /// </summary>
        /// <param name="objInfoNamedPipe">Objeto do tipo INFONamedPipe</param>
        /// <param name="alias_certificate">Alias do certificado</param>
        /// <returns></returns>
        public async Task<INFOAssinaturaParametro> Assinar(INFONamedPipe objInfoNamedPipe, string alias_certificate)
        {            
            // This stays null for any action code other than the two signature codes, so callers
            // get null rather than an error.
            INFOAssinaturaParametro objAssinaturaDigitalRetorno = null;

            // ACAONamedPipe holds an int, so the enum values are cast before comparing.
            if (objInfoNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ASSINATURA_DIGITAL)
			{
                objAssinaturaDigitalRetorno = await AssinarComCryptoAlg(objInfoNamedPipe, alias_certificate);
            }
            else if (objInfoNamedPipe.ACAONamedPipe == (int)INFOEnum.NAMEDPIPE_ACTIONS.ASSINATURA_DIGITAL_SEM_HASH_CRYPTO_ALG)
            {
                objAssinaturaDigitalRetorno = await AssinarSemCryptoAlg(objInfoNamedPipe, alias_certificate);
            }

            return objAssinaturaDigitalRetorno;
        }

        /// <summary>
        /// Método responsável por solicitar a assinatura digital com SHA256withRSA e SHA512withRSA.
        /// </summary>
        /// <param name="objInfoNamedPipe">Objeto do tipo INFONamedPipe.</param>
        /// <param name="alias_certificate">Alias do certificado para uso da chave privada.</param>
        /// <returns>Retorna um string Json</returns>
        public async Task<INFOAssinaturaParametro> AssinarComCryptoAlg(INFONamedPipe objInfoNamedPipe, string alias_certificate)
        {
            // This remains null when the service answers with a non-success status.
            INFOAssinaturaParametro objAssinaturaDigitalRetorno = null;

            try
            {

                // RestSharp's synchronous Execute runs on a pool thread. The lambda writes the
                // captured result variable, which is read only after the await completes.
                await Task.Run(() =>
                {

                    // Detailed logging happens only when GravaLogCompleto is exactly "Y". The
                    // comparison is case-sensitive, and it throws if GravaLogCompleto is null.
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> Pré envio ao PSC para Assinatura. Alias: " + objInfoNamedPipe.Alias + " Hash: " + objInfoNamedPipe.ValorBase64);

                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    // The client is passed by ref, so SetProxyToRestClient can replace the
                    // instance used from here on.
                    BLLProxy.SetProxyToRestClient(ref client);
                    RestRequest restRequest = new RestRequest("oauth/signature/", Method.POST);
                    restRequest.AddHeader("Accept", "application/json");
                    restRequest.AddHeader("Content-type", "application/json");

                    // The client is created anew on each call, so this default header carries
                    // whatever token is current at call time.
                    client.AddDefaultHeader("Authorization",
                    string.Format("Bearer {0}", BLLGlobal.Instance.TokenAcesso));

                    INFOHash objInfoHash = new INFOHash();
                    objInfoHash.ListaHashes = new List<INFOAssinaturaDigital>();

                    // Padding, hash algorithm and signature format are copied unchanged from the
                    // pipe message. The fresh GUID gives each request's single item its own ID.
                    INFOAssinaturaDigital objItensAssinatura = new INFOAssinaturaDigital()
                    {
                        Alias = objInfoNamedPipe.Alias,
                        Hash = objInfoNamedPipe.ValorBase64,
                        PaddingMethod = objInfoNamedPipe.PaddingMethod,
                        HashAlgorithm = objInfoNamedPipe.HashAlgorithm,
                        SignatureFormat = objInfoNamedPipe.SignatureFormat,
                        ID = Guid.NewGuid().ToString()
                    };
                    // The top-level CertificateAlias (the method argument) selects the key, while
                    // the item's Alias comes from the pipe message. The two values are set
                    // independently.
                    objInfoHash.CertificateAlias = alias_certificate;
                    objInfoHash.ListaHashes.Add(objItensAssinatura);

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON enviado ao PSC: " + JsonConvert.SerializeObject(objInfoHash, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                    // Null properties are omitted from the body rather than sent as null. The same
                    // settings are used for the logged JSON, so the log matches what is sent.
                    restRequest.AddParameter("text/json", JsonConvert.SerializeObject(objInfoHash, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }), ParameterType.RequestBody);


                    var response = client.Execute(restRequest);

                    // On failure, the certificate's fingerprint is looked up from the alias. When
                    // the lookup yields a non-empty value, the stored authorization token for it
                    // is removed.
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
                            BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON retornado do PSC: " + response.Content);

                        // A failed call is reported as null, not as an exception, so callers must
                        // check for null.
                        objAssinaturaDigitalRetorno = null;
                    }
                    else
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON retornado do PSC: " + response.Content);

                        // JsonRetornoAPI keeps the raw response body alongside the parsed fields.
                        objAssinaturaDigitalRetorno = JsonConvert.DeserializeObject<INFOAssinaturaParametro>(response.Content);
                        objAssinaturaDigitalRetorno.JsonRetornoAPI = response.Content;
                    }
                });
            }
            catch (Exception ex)
            {
                // Network or JSON exceptions raised inside Task.Run reach the caller through this
                // rethrow.
                throw ex;
            }

            return objAssinaturaDigitalRetorno;
        }

        /// <summary>
        /// Método responsável por solicitar a assinatura digital com NONEwithRSA.
        /// </summary>
        /// <param name="objInfoNamedPipe">Objeto do tipo INFONamedPipe.</param>
        /// <param name="alias_certificate">Alias do certificado para uso da chave privada.</param>
        /// <returns>Retorna um string Json</returns>
        public async Task<INFOAssinaturaParametro> AssinarSemCryptoAlg(INFONamedPipe objInfoNamedPipe, string alias_certificate)
        {
            INFOAssinaturaParametro objAssinaturaDigitalRetorno = null;

            try
            {

                await Task.Run(() =>
                {

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> Pré envio ao PSC para Assinatura. Alias: " + objInfoNamedPipe.Alias + " Hash: " + objInfoNamedPipe.ValorBase64);

                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    BLLProxy.SetProxyToRestClient(ref client);
                    // This endpoint receives the hash without a hash algorithm. Apart from the URL
                    // and the missing HashAlgorithm, the request is built as in
                    // AssinarComCryptoAlg.
                    RestRequest restRequest = new RestRequest("oauth/signature-without-hashing-cryptographic-alg/", Method.POST);
                    restRequest.AddHeader("Accept", "application/json");
                    restRequest.AddHeader("Content-type", "application/json");

                    client.AddDefaultHeader("Authorization",
                    string.Format("Bearer {0}", BLLGlobal.Instance.TokenAcesso));

                    INFOHash objInfoHash = new INFOHash();

                    objInfoHash.ListaHashes = new List<INFOAssinaturaDigital>();

                    // HashAlgorithm is not assigned here, so with NullValueHandling.Ignore it is
                    // left out of the body whenever its default is null.
                    INFOAssinaturaDigital objItensAssinatura = new INFOAssinaturaDigital()
                    {
                        Alias = objInfoNamedPipe.Alias,
                        Hash = objInfoNamedPipe.ValorBase64,
                        PaddingMethod = objInfoNamedPipe.PaddingMethod,
                        SignatureFormat = objInfoNamedPipe.SignatureFormat,
                        ID = Guid.NewGuid().ToString()
                    };
                    objInfoHash.CertificateAlias = alias_certificate;
                    objInfoHash.ListaHashes.Add(objItensAssinatura);

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON enviado ao PSC: " + JsonConvert.SerializeObject(objInfoHash, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                    restRequest.AddParameter("text/json", JsonConvert.SerializeObject(objInfoHash, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }), ParameterType.RequestBody);


                    var response = client.Execute(restRequest);

                    // Here a failure only logs and returns null. The stored authorization token is
                    // kept, unlike the failure branch of AssinarComCryptoAlg.
                    if (!response.IsSuccessful)
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON retornado do PSC: " + response.Content);

                        objAssinaturaDigitalRetorno = null;
                    }
                    else
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLAssinarDados() --> JSON retornado do PSC: " + response.Content);

                        objAssinaturaDigitalRetorno = JsonConvert.DeserializeObject<INFOAssinaturaParametro>(response.Content);
                        // The raw body is attached as in the other signing path.
                        objAssinaturaDigitalRetorno.JsonRetornoAPI = response.Content;
                    }
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return objAssinaturaDigitalRetorno;
        }
    }
}
