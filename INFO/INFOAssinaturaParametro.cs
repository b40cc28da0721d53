/*
 * Signature reply: a list of per-entry signatures with a shared certificate alias, plus
 * JsonRetornoAPI, which has no JsonProperty and so serializes under its own name.
 */
using System.Collections.Generic;
using INFO.ViewModel;
using Newtonsoft.Json;

namespace INFO
{
  public class INFOAssinaturaParametro
  {
    [JsonProperty("signatures")]
    public List<INFOAssinaturaDigitalParametro> ListaAssinaturas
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

    /// <summary>
    /// Leaves every property null, ListaAssinaturas included, until assigned.
    /// </summary>
    public INFOAssinaturaParametro ()
		{
		}
    
  }
}
