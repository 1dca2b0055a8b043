/*
 * Base for event filters; Active starts true, and subclasses decide through FilterEvent.
 */
namespace Evtero.Events.Filters
{
  public abstract class AbstractEventFilter
  {
    public bool Active;
    
    
    protected AbstractEventFilter()
    {
      Active = true;
    }
    
    public abstract bool FilterEvent(IEventListener listener, Event e);
  }
}
