/*
 * Reply carrying an authorization code and a redirect URL, bound to camelCase keys, unlike the
 * snake_case keys used by most types here.
 */
using INFO.ViewModel;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOCodigoAutorizacaoParametro
  {
    [JsonProperty("authorizationToken")]
    public string CodigoAutorizacao
    {
      get;
      set;
    }

    [JsonProperty("redirectUrl")]
    public string RedirectUrl
    {
      get;
      set;
    }
  }
}
