/*
 * Base class for events that records whether a listener accepted or captured the event. Capture
 * sets both flags and the accepter and then locks the state, so later Accept, Ignore and Capture
 * calls do nothing. Plain Accept sets the flag but leaves the accepter unchanged.
 */
using System;


namespace Evtero.Events
{

  public abstract class Event
  {
    private IEventListener _accepter;
    private EventFlags _flags;
    
    protected Event() {}
    
    [Flags]
    private enum EventFlags
    {
      Accepted = 0x1,
      Captured = 0x2
    }
    
    public bool IsAccepted => (_flags & EventFlags.Accepted) != 0;

    public bool IsCaptured => (_flags & EventFlags.Captured) != 0;

    public IEventListener Accepter => this._accepter;

    public void Accept()
    {
      if (IsCaptured)
        return;
      _flags |= EventFlags.Accepted;
    }
    
    public void Capture(IEventListener accepter)
    {
      if (IsCaptured)
        return;
      _flags = EventFlags.Accepted | EventFlags.Captured;
      this._accepter = accepter;
    }

    public void Accept(IEventListener accepter)
    {
      if (IsCaptured)
        return;
      this._accepter = accepter;
      _flags |= EventFlags.Accepted;
    }

    public void Ignore()
    {
      if (IsCaptured)
        return;
      _flags &= ~EventFlags.Accepted;
    }
  }
}
