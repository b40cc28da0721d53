/*
 * Enumerations nested in one class, so they are referenced as INFOEnum.TIPO_INDICE and so on.
 * ASSINATURA_DIGITAL appears in two enums without clashing because each enum is its own scope.
 */
namespace INFO
{
  public class INFOEnum
  {
    public enum TIPO_AUTENTICACAO
    { 
      INSTALAR_CERTIFICADO = 1,
      ASSINATURA_DIGITAL = 2,
      TRANSACAO = 3,
    }

    public enum NAMEDPIPE_ACTIONS 
    { 
      ASSINATURA_DIGITAL = 1,
      ASSINATURA_DIGITAL_SEM_HASH_CRYPTO_ALG = 2,
      ENCRYPT = 3,
    }

    public enum TIPO_INDICE 
    { 
      CPF = 1,
      CNPJ = 2,
    }
    
    /// <summary>
    /// Each non-zero value equals its named span in seconds, e.g. M5 = 5 × 60 = 300 and H12 = 12 ×
    /// 3600 = 43200; USO is 0.
    /// </summary>
    public enum TEMPO_VALIDADE_TOKEN
    {
      USO = 0,
      M5 = 300,
      H12 = 43200,
      D1 = 86400,
      D2 = 172800,
      D3 = 259200,
      D7 = 604800,
    }
    
    public enum TIPO_SERVICE_PROVIDER
    {
      CSP = 1,
      CNG = 2,
    }
    
  }
}
