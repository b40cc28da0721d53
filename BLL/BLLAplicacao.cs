/*
 * Registers this desktop client with the remote service by posting a fixed application description
 * to "oauth/application/" and stores the returned client id and secret in the shared BLLGlobal
 * singleton. The blocking REST call runs inside Task.Run, so awaiting BoRegistrarAplicacao keeps
 * the caller free, and it has to finish before any code reads BLLGlobal.Instance.ClientId or
 * ClientSecret.
 */
using INFO;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLL
{
    /// <summary>
    /// Classe BLLAplicacao. Responsável por realizar o registro da aplicação para obtenção do ClientId.
    /// </summary>
    public class BLLAplicacao
    {
        /// <summary>
        /// Método responsável por realizar o registro da aplicação para obtenção do ClientId.
        /// </summary>
        /// <returns></returns>
        public async Task BoRegistrarAplicacao()
        {
            try
            {
                
                await Task.Run(() =>
                {
                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    RestRequest restRequest = new RestRequest("oauth/application/", Method.POST);
                    restRequest.AddHeader("Accept", "application/json");

                    restRequest.Parameters.Clear();

                    INFOAplicacao objResource = new INFOAplicacao()
                    {
                        Nome = ".Net VIDaaS Connect",
                        URIs = new List<string>(){"http://www.empresa.example"},
                        Email = "contato@empresa.example",
                        Comentarios = "VIDaaS Connect versão para Desktop"
                    };
                    

                    // In RestSharp a RequestBody parameter uses its name as the content type, so
                    // the serialized INFOAplicacao is sent as an "application/json" body.
                    restRequest.AddParameter("application/json", JsonConvert.SerializeObject(objResource), ParameterType.RequestBody);

                    var response = client.Execute(restRequest);
                    // The error body is read as a JSON string literal. A body that is not a JSON
                    // string makes DeserializeObject throw a JSON exception instead of the
                    // InvalidOperationException.
                    if (!response.IsSuccessful)
                        throw new InvalidOperationException(JsonConvert.DeserializeObject<string>(response.Content));
                    

                    INFOAplicacaoParametro objAplicacaoParametro = JsonConvert.DeserializeObject<INFOAplicacaoParametro>(response.Content);
                    // Each successful call overwrites the global client id and secret, so the
                    // latest registration wins.
                    BLLGlobal.Instance.ClientId = objAplicacaoParametro.ClienteId;
                    BLLGlobal.Instance.ClientSecret = objAplicacaoParametro.ClientSecret;
                });

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
