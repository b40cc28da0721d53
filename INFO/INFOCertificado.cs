/*
 * Certificate entry with alias and certificate text bound to JSON keys; Id has no attribute and
 * serializes as Id.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOCertificado
  {
    public string Id 
    {
      get;
      set;
    }
    
    [JsonProperty("alias")]
    public string Alias
    {
      get;
      set;
    }
    
    [JsonProperty("certificate")]
    public string Certificado
    {
      get;
      set;
    }
    
  }
}
