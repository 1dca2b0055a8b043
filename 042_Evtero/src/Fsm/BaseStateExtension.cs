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

        /// <summary>
        /// A state's Root is the top of its tree, a BaseState once the state has a parent.
        /// </summary>
        public static void SendEvent(this AbstractState state, Event e)
        {
            ((BaseState)state).SendEvent(e);
        }
    }
}
