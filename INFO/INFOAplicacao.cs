/*
 * JSON shape of an application record: name, comments, redirect URIs and email. Newtonsoft maps
 * each property to the snake_case key named in its attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOAplicacao
  {
    [JsonProperty("name")]
    public string Nome
    {
      get;
      set;
    }

    [JsonProperty("comments")]
    public string Comentarios
    {
      get;
      set;
    }
    
    [JsonProperty("redirect_uris")]
    public List<string> URIs
    {
      get;
      set;
    }
    
    [JsonProperty("email")]
    public string Email
    {
      get;
      set;
    }

  }
}
