/*
 * One slot entry from a lookup reply: its alias and a label.
 */
using Newtonsoft.Json;

namespace INFO 
{
  public class INFOSlotDetalhe
  {
    [JsonProperty("slot_alias")]
    public string SlotAlias
    {
      get;
      set;
    }

    [JsonProperty("label")]
    public string Label
    {
      get;
      set;
    }    
    
  }
}
