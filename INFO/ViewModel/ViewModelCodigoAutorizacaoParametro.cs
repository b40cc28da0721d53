/*
 * Pairs an authorization-code request with the reply holding the code and redirect URL.
 */
namespace INFO.ViewModel
{
  public class ViewModelCodigoAutorizacaoParametro
  {    
    public INFOCodigoAutorizacao ObjInfoCodigoAutorizacao
    {
      get;
      set;
    }
    
    public INFOCodigoAutorizacaoParametro ObjInfoCodigoAutorizacaoParametro
    {
      get;
      set;
    }
    
  }
}
