/*
 * Sends one HTTP request built from the values given to the constructor and keeps the outcome in
 * Success and ResponseMessage. SendRequestAsync never throws: a failed call is turned into Success
 * false with the exception message, so callers check Success rather than catching. A new
 * HttpClient is created and disposed for each send.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Cliente REST das telas de emissão: envia o corpo ao endereço com o método informado e guarda a resposta.
    /// </summary>
    public class RESTClient
    {
        private readonly string contentType;
        private readonly string url;
        private readonly string body;
        private readonly string method;

        public bool Success { get; private set; }
        public string ResponseMessage { get; private set; }

        /// <summary>
        /// method is passed to HttpMethod as given, so it must be an upper-case verb such as "POST"
        /// or "PUT" to match the GET check below.
        /// </summary>
        public RESTClient(string contentType, string url, string body, string method = "POST")
        {
            this.contentType = contentType;
            this.url = url;
            this.body = body;
            this.method = method;
        }

        public async Task SendRequestAsync()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    // GET requests go without a body; every other method sends body as UTF-8 with
                    // contentType, and a null body makes StringContent throw into the catch.
                    if (method != "GET")
                        request.Content = new StringContent(body, Encoding.UTF8, contentType);
                    // The same media type is asked for in Accept; an invalid value makes ParseAdd
                    // throw into the catch.
                    request.Headers.Accept.ParseAdd(contentType);

                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        // The body is read even for error statuses, so a 4xx or 5xx reply leaves
                        // the server's text here with Success false.
                        ResponseMessage = await response.Content.ReadAsStringAsync();
                        Success = response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                // ResponseMessage then holds the exception text instead of a server reply.
                Success = false;
                ResponseMessage = ex.Message;
                if (BLL.BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLL.BLLGlobal.LOG.Error(" Classe: RESTClient || Método: SendRequestAsync() -->  " + ex.Message);
            }
        }
    }
}
