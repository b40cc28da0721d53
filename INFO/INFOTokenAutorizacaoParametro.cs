/*
 * Token reply: the access token with its type, lifetime and scope, the identification it was
 * granted for, and the OAuth error fields. One type holds either outcome, depending on what is
 * read into it.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOTokenAutorizacaoParametro
  {
    [JsonProperty("access_token")]
    public string AccessToken
    {
      get;
      set;
    }

    [JsonProperty("token_type")]
    public string TokenType
    {
      get;
      set;
    }

    /// <summary>
    /// Held as text, so it needs parsing before any expiry arithmetic.
    /// </summary>
    [JsonProperty("expires_in")]
    public string ExpiresIn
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

    [JsonProperty("authorized_identification_type")]
    public string AuthorizedIdentificationType
    {
      get;
      set;
    }

    [JsonProperty("authorized_identification")]
    public string AuthorizedIdentification
    {
      get;
      set;
    }

    [JsonProperty("error")]
    public string Error
    {
      get;
      set;
    }

    [JsonProperty("error_description")]
    public string ErrorDescription
    {
      get;
      set;
    }

    [JsonProperty("error_uri")]
    public string ErrorUri
    {
      get;
      set;
    }
  }
}
