/*
 * Applies the same duplicate video decoder removal to anticipator backgrounds and to anticipator
 * borders, so within each set, objects with the same video name end up with one shared player.
 */
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    class AllAnticipatorsOptimizer : IAnticipatorOptimizer
    {
        void IAnticipatorOptimizer.OptimizeAnticipatorBackgrounds(System.Collections.Generic.IEnumerable<GameComponent> objects)
        {
            SceneObjectsOptimizer.RemoveDuplicatedDecoders(objects);
        }

        void IAnticipatorOptimizer.OptimizeAnticipatorBorders(System.Collections.Generic.IEnumerable<GameComponent> objects)
        {
            SceneObjectsOptimizer.RemoveDuplicatedDecoders(objects);
        }
    }
}
