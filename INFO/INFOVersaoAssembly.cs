/*
 * Holds one assembly version as a string, with no parsing or comparison.
 */
namespace INFO
{
  public class INFOVersaoAssembly
  {
    public string Versao
    {
      get;
      set;
    }

  }
}
