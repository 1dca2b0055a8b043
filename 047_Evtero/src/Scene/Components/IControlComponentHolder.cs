/*
 * Adds an actions collection to the base holder's frame pulse and state machine.
 */
using Evtero.Components;

namespace Evtero.Scene.Components
{
    public interface IControlComponentHolder : IBaseComponentHolder
    {
        ActionsCollection ActionsCollection { get; }
    }
}
