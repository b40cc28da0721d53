/*
 * Pairs application data with the reply that carries its credentials and status.
 */
namespace INFO.ViewModel
{
	public class ViewModelAplicacaoParametros 
	{
    
    public INFOAplicacao ObjInfoAplicacao
    {
      get;
      set;
    }
    
    public INFOAplicacaoParametro ObjInfoAplicacaoParametro
    {
      get;
      set;
    }
    
	}
}
