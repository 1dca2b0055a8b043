/*
 * Event that carries one read-only parameter set at construction.
 */
namespace Evtero.Events
{
  public class ParamEvent<T> : Event
  {
    public readonly T Param;
    
    public ParamEvent(T param) 
    {
      Param = param;
    }
  }
}
