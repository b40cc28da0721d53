/*
 * Authorization request whose field names follow OAuth 2.0 with PKCE: client id, code challenge
 * and its method, response type, scope and a login hint.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOCodigoAutorizacao
  {
    [JsonProperty("client_id")]
    public string ClientId
    {
      get;
      set;
    }

    [JsonProperty("code_challenge")]
    public string CodeChallenge
    {
      get;
      set;
    }

    [JsonProperty("code_challenge_method")]
    public string CodeChallengeMethod
    {
      get;
      set;
    }

    [JsonProperty("response_type")]
    public string ResponseType
    {
      get;
      set;
    }

    [JsonProperty("scope")]
    public string Scope
    {
      get;
      set;
    }

    /// <summary>
    /// Description comes from System.ComponentModel and only documents CPF/CNPJ as the expected
    /// content; Newtonsoft ignores it.
    /// </summary>
    [JsonProperty("login_hint"), Description("CPF/CNPJ")]
    public string LoginHint
    {
      get;
      set;
    }
    
  }
}
