/*
 * Lookup by CPF or CNPJ with client credentials; TipoIndiceCidadaoCPFCNPJ binds to user_cpf_cnpj
 * and Indice binds to val_cpf_cnpj.
 */
using Newtonsoft.Json;

namespace INFO
{
  public class INFOBuscaRegistroCidadaoEmpresa
  {
    [JsonProperty("client_id")]
    public string ClienteId
    {
      get;
      set;
    }

    [JsonProperty("client_secret")]
    public string ClientSecret
    {
      get;
      set;
    }

    [JsonProperty("user_cpf_cnpj")]
    public string TipoIndiceCidadaoCPFCNPJ
    {
      get;
      set;
    }
    
    [JsonProperty("val_cpf_cnpj")]
    public string Indice
    {
      get;
      set;
    }
  }
}
