/*
 * Reply holding a status and a list of INFOCertificado under certificates; the list stays null
 * when that key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOCertificadoStatus
  {
    [JsonProperty("status")]
    public string Status
    {
      get;
      set;
    }
    
    [JsonProperty("certificates")]
    public List<INFOCertificado> ListaCertificadoDigital
    {
      get;
      set;
    }
    
  }
}
