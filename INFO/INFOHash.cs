/*
 * Hashing request: one certificate alias shared by a list of INFOAssinaturaDigital entries stored
 * under hashes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOHash
  {    
    [JsonProperty("certificate_alias")]
    public string CertificateAlias
    {
      get;
      set;
    }

    [JsonProperty("hashes")]
    public List<INFOAssinaturaDigital> ListaHashes
    {
      get;
      set;
    }
    
  }
}
