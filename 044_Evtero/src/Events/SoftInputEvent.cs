/*
 * Event carrying a soft input state that is set once in the constructor.
 */
namespace Evtero.Events
{
    public class SoftInputEvent : Event
    {
        public readonly SoftInputState State;
        
        public SoftInputEvent(SoftInputState state)
        {
            State = state;
        }
    }
}
