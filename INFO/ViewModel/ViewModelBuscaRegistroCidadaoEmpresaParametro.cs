/*
 * Pairs a CPF/CNPJ lookup request with its slot reply; both properties stay null until assigned.
 */
namespace INFO.ViewModel 
{
  public class ViewModelBuscaRegistroCidadaoEmpresaParametro
  {
    public INFOBuscaRegistroCidadaoEmpresa ObjInfoBuscaRegistroCidadaoEmpresa
    {
      get;
      set;
    }
    
    public INFOBuscaRegistroCidadaoEmpresaParametro ObjInfoBuscaRegistroCidadaoEmpresaParametro
    {
      get;
      set;
    }

  }
}
