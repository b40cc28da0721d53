/*
 * Reply data for an application request, carrying client credentials plus a status and message;
 * Newtonsoft binds each property to the JSON key named in its attribute.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOAplicacaoParametro
  {

    [JsonProperty("client_id")]
    public string ClienteId
    {
      get;
      set;
    }

    [JsonProperty("client_secret")]
    public string ClientSecret
    {
      get;
      set;
    }

    [JsonProperty("status")]
    public string Status
    {
      get;
      set;
    }
    
    [JsonProperty("message")]
    public string Mensagem 
    {
      get;
      set;
    }
    
  }
}
