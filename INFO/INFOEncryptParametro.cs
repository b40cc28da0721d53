/*
 * Encryption result with data and alias keys, plus JsonRetornoAPI, which lacks an attribute and so
 * serializes under its own name.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOEncryptParametro
  {

    [JsonProperty("data")]
    public string Data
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

    public string JsonRetornoAPI
    {
      get;
      set;
    }

    public INFOEncryptParametro ()
		{
		}

		
  }
}
