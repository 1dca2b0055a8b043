/*
 * Finds a sound player for a node. It returns null for null, the node itself when it is a
 * SoundPlayerNode, and otherwise its first child if that child is one, else null.
 */
using Evtero.Scene.V3;
using System.Linq;

namespace ZALVETIA.Machines.Core.Sounds
{
    public static class SoundExtensions
    {
        public static SoundPlayerNode ExtractSound(this AbstractNode container)
        {
            if(container == null)
                return null;

            var node = container as SoundPlayerNode;

            if (node != null)
                return node;

            return container.Children.FirstOrDefault() as SoundPlayerNode;
        }
    }
}
