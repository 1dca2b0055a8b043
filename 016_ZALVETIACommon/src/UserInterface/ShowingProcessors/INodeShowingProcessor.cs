/*
 * Declares a processor applied to one game component and later released; the in modifier lets a
 * base-type processor serve derived types.
 */
using JetBrains.Annotations;
using Evtero.Components;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    public interface INodeShowingProcessor<in T> where T : GameComponent
    {
        void Process([NotNull] T sceneObject);

        void Release();
    }
}
