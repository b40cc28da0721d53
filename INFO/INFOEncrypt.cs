/*
 * Encryption input: the data text and a certificate alias, under snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOEncrypt
  {
    [JsonProperty("certificate_alias")]
    public string CertificateAlias
    {
      get;
      set;
    }

    [JsonProperty("data")]
    public string Data
    {
      get;
      set;
    }
    
  }
}
