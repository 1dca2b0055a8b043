/*
 * Finds an object's root and sends or processes events for objects of one type.
 */
using Evtero.Components;
using Evtero.Events;

namespace Evtero.Scene
{
    public interface ISceneLayer<T>
    {
        T GetRoot(T obj);
        void SendEvent(T obj, Event e);
        void ProcessEvent(T obj, Event e);
    }
}
