/*
 * Events that name a signal and its sender; the generic form adds one read-only parameter, and
 * each field is set only in the constructor.
 */
namespace Evtero.Events
{
  public class SignalEvent : Event
  {
    public readonly object Sender;
    public readonly string Name;

    public SignalEvent(object sender, string name) 
    {
      this.Sender = sender;
      this.Name = name;
    }
  }

  public class SignalEvent<T> : SignalEvent
  {
    public readonly T Param;
    
    public SignalEvent(object sender, string name, T param) : base(sender, name)
    {
      this.Param = param;
    }
  }
}
