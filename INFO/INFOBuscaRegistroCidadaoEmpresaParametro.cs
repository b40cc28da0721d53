/*
 * Lookup reply listing slot details under slots, with a status string; Slot stays null if the
 * slots key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOBuscaRegistroCidadaoEmpresaParametro
  {
    [JsonProperty("slots")]
    public List<INFOSlotDetalhe> Slot
    {
      get;
      set;
    }
    
    [JsonProperty("status")]
    public string Status
    {
      get;
      set;
    }
    
  }
}
