/*
 * Processes an event from a root component through a scene layer, returning a bool result.
 */
using Evtero.Components;
using Evtero.Events;

namespace Evtero.Scene
{
    public interface IPropagatorStrategy<TComponent, TEvent>
        where TComponent : GameComponent
        where TEvent : Event
    {
        bool ProcessEvent(TComponent root, ISceneLayer<TComponent> sceneLayer, TEvent touchEvent);
    }
}
