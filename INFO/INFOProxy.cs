/*
 * Proxy settings: an id, four independent mode flags, a configuration URL, a manual host and port,
 * a bypass list and optional credentials. Nothing in this type keeps the mode flags mutually
 * exclusive.
 */
namespace INFO
{
  public class INFOProxy
  {
    
    public string IdProxy
    {
      get;
      set;
    }

    public bool IsSemProxy
    {
      get;
      set;
    }

    public bool IsProxySistema
    {
      get;
      set;
    }

    public bool IsScriptProxy
    {
      get;
      set;
    }

    public string URLConfiguracao
    {
      get;
      set;
    }

    public bool IsProxyManual
    {
      get;
      set;
    }

    public string HTTP
    {
      get;
      set;
    }

    /// <summary>
    /// Kept as text, so it must be parsed before use as a port number.
    /// </summary>
    public string Porta
    {
      get;
      set;
    }

    public string NaoUtilizarProxyEnderecos
    {
      get;
      set;
    }

    public bool IsAutenticacaoProxy
    {
      get;
      set;
    }

    public string Usuario
    {
      get;
      set;
    }

    /// <summary>
    /// Plain string; IsSalvaUsuarioSenha is only a flag, and this type has no storage logic of its
    /// own.
    /// </summary>
    public string Senha
    {
      get;
      set;
    }

    public bool IsSalvaUsuarioSenha
    {
      get;
      set;
    }

  }
}
