/*
 * One hash entry for signing: an id, an alias, the hash text, and the names of the hash algorithm,
 * signature format and padding method that go with it. Newtonsoft maps each property to the
 * snake_case key given in its attribute.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOAssinaturaDigital
  {
    [JsonProperty("id")]
    public string ID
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

    [JsonProperty("hash")]
    public string Hash
    {
      get;
      set;
    }    

    [JsonProperty("hash_algorithm")]
    public string HashAlgorithm
    {
      get;
      set;
    }

    [JsonProperty("signature_format")]
    public string SignatureFormat
    {
      get;
      set;
    }    

    [JsonProperty("padding_method")]
    public string PaddingMethod
    {
      get;
      set;
    }    
    
  }
}
