/*
 * Posts a SOAP envelope as text/xml with a SOAPAction header and records the outcome instead of
 * throwing. Started, Done, Success, Error and ResponseMessage let a caller poll progress: Started
 * turns true when sending begins and Done when it ends, whether it worked or not. On success Error
 * stays empty; on an HTTP error it holds the status name, and on an exception the exception
 * message.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Cliente SOAP 1.1 das telas de emissão: envia o envelope com o SOAPAction e guarda a resposta.
    /// </summary>
    public class SOAPClient
    {
        private readonly string endpoint;
        private readonly string soapAction;
        private readonly string message;

        public bool Started { get; private set; }
        public bool Done { get; private set; }
        public bool Success { get; private set; }
        public string Error { get; private set; } = string.Empty;
        public string ResponseMessage { get; private set; } = string.Empty;

        public SOAPClient(string endpoint, string soapAction, string message)
        {
            this.endpoint = endpoint;
            this.soapAction = soapAction;
            this.message = message;
        }

        public async Task SendRequestAsync()
        {
            // Set before the first await, so it is already true when the caller gets the task
            // back, even if the send then fails.
            Started = true;
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint))
                {
                    // StringContent adds the charset, so the header sent is text/xml with charset
                    // utf-8.
                    request.Content = new StringContent(message, Encoding.UTF8, "text/xml");
                    request.Headers.Add("SOAPAction", soapAction);

                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        // The reply body is kept for failed statuses too, which lets a caller read
                        // a SOAP fault.
                        ResponseMessage = await response.Content.ReadAsStringAsync();
                        Success = response.IsSuccessStatusCode;
                        if (!Success)
                            Error = response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // ResponseMessage is not reset here, so after an exception it still holds its
                // previous value, empty on the first call.
                Success = false;
                Error = ex.Message;
                if (BLL.BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLL.BLLGlobal.LOG.Error(" Classe: SOAPClient || Método: SendRequestAsync() -->  " + ex.Message);
            }
            finally
            {
                // In finally so Done becomes true on every path; Done with Success false means the
                // call ended in failure.
                Done = true;
            }
        }
    }
}
