/*
 * Delegate signature for handlers that receive an AssinaturaDigitalEventArgs along with the object
 * that raised the event.
 */
namespace INFO.EventHandlers 
{
  public delegate void AssinaturaDigitalEventHandler(object sender, AssinaturaDigitalEventArgs e);
}
