using Evtero.Events;

namespace Evtero.Fsm
{
    public static class BaseStateExtension
    {
        public static void SendEvent(this BaseState state, string param)
        {
            // Wraps the string in a ParamEvent so transitions can test against it.
            state.SendEvent(new ParamEvent<string>(param));
        }
    }
}
