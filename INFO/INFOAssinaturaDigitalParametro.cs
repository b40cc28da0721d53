/*
 * One signature entry as JSON: the entry id, the certificate alias and the raw signature text.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOAssinaturaDigitalParametro
  {
    [JsonProperty("id")]
    public string ID
    {
      get;
      set;
    }

    [JsonProperty("certificate_alias")]
    public string CertificateAlias
    {
      get;
      set;
    }

    [JsonProperty("raw_signature")]
    public string RawSignature
    {
      get;
      set;
    }
    
  }
}
