/*
 * Exposes the render states component of an object that holds one.
 */
using Evtero.Components;

namespace Evtero.Scene.Components
{
    public interface IRenderStatesComponentHolder
    {
        RenderStatesComponent RenderStatesComponent { get; }
    }
}
