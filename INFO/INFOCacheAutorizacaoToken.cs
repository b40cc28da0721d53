/*
 * Cache entry pairing a token reply with a certificate fingerprint, an id and a DateTime, which is
 * DateTime.MinValue unless set.
 */
using System;

namespace INFO
{
  public class INFOCacheAutorizacaoToken
  {
    public string CertificateFingerprint
    {
      get;
      set;
    }
    
    public string Id
    {
      get;
      set;
    }
    
    public INFOTokenAutorizacaoParametro TokenAutorizacao
    {
      get;
      set;
    }
    
    public DateTime DataHora
    {
      get;
      set;
    }
    
  }
}
