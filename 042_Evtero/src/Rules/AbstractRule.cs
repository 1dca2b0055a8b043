/*
 * Base for rules that decide whether an event passes.
 */
using Evtero.Events;

namespace Evtero.Rules
{
  public abstract class AbstractRule
  {
    protected AbstractRule()
    {
    }

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void Reset()
    {
    }

    public abstract bool Test(Event ev);
  }
}
