/*
 * Signing contract: implementers run one command per parameter set and are IDisposable, so callers
 * should dispose them.
 */
using System;
using INFO;
using INFO.EventHandlers;

namespace INFO.Interfaces
{
  public interface IAssinaturaDigital : IDisposable
  {
    void executeCommand(INFOAssinaturaDigitalParametro AssinaturaDigitalAttr);
  }
}
