/*
 * A rule tests an Event for a true or false result and can be reset.
 */
using Evtero.Events;

namespace Evtero.Rules 
{
    public interface IRule
    {
        bool Test(Event ev);
        void Reset();
    }
}
