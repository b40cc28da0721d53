/*
 * Token request body in OAuth 2.0 authorization-code form: grant type, client credentials, the
 * code, the redirect URI and the PKCE code verifier.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOTokenAutorizacao
  {
    [JsonProperty("grant_type")]
    public string GrantType
    {
      get;
      set;
    }

    [JsonProperty("client_id")]
    public string ClientId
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

    [JsonProperty("code")]
    public string CodigoAutorizacao
    {
      get;
      set;
    }

    [JsonProperty("redirect_uri")]
    public string RedirectUri
    {
      get;
      set;
    }

    /// <summary>
    /// Under PKCE, this is the value whose transform gave the code_challenge sent in the
    /// authorization request.
    /// </summary>
    [JsonProperty("code_verifier")]
    public string CodeVerifier
    {
      get;
      set;
    }
    
  }
}
