/*
 * Event data carrying a single settable flag, which stays false unless the raiser sets it.
 */
using System;
using INFO;

namespace INFO.EventHandlers
{
  [Serializable]
  public class AssinaturaDigitalEventArgs : EventArgs
  {
    public bool isDisposeDomainCalled
    {
      get;
      set;
    }
  }
}
