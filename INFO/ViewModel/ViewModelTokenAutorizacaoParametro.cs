/*
 * Pairs a token request with its token reply; neither is created here, so both start null.
 */
namespace INFO.ViewModel 
{
  public class ViewModelTokenAutorizacaoParametro
  {    
    public INFOTokenAutorizacao ObjInfoTokenAutorizacao
    {
      get;
      set;
    }
    
    public INFOTokenAutorizacaoParametro ObjInfoTokenAutorizacaoParametro
    {
      get;
      set;
    }

  }
}
