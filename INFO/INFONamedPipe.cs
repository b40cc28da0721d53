/*
 * Message for a named-pipe exchange: an action code, a Base64 value, the certificate alias and
 * thumbprint, and the signing parameters.
 */
namespace INFO
{
  public class INFONamedPipe
  {
    
    /// <summary>
    /// Plain int, so a NAMEDPIPE_ACTIONS value must be cast in and out, and nothing here limits it
    /// to that enum's values 1 to 3.
    /// </summary>
    public int ACAONamedPipe
    {
      get;
      set;
    }

    public string ValorBase64
    {
      get;
      set;
    }

    public string Alias
    {
      get;
      set;
    }
    
    public string Thumbprint
    {
      get;
      set;
    }
    
    public string SignatureFormat
    {
      get;
      set;
    }
    
    public string HashAlgorithm
    {
      get;
      set;
    }
    
    public string PaddingMethod
    {
      get;
      set;
    }
    
  }
}
