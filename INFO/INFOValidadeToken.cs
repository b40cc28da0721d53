/*
 * Token validity choice: a lifetime in TempoValidade, an id and a certificate fingerprint.
 */
namespace INFO
{
  public class INFOValidadeToken
  {
    public int TempoValidade
    {
      get;
      set;
    }

    public string Id
    {
      get;
      set;
    }

    public string CertificateFingerprint
    {
      get;
      set;
    }
  }
}
