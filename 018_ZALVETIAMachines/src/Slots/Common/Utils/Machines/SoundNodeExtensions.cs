using System.Linq;
using Evtero.Scene.V3;

namespace Slots.Common.Utils.Machines
{
    /// <summary>A sound node of a machine's sounds scene: the sound it plays.</summary>
    public static class SoundNodeExtensions
    {
        /// <summary>The node itself where it is a sound player, else its first child that is one (null for none).</summary>
        public static SoundPlayerNode GetSound(this AbstractNode node)
        {
            return node as SoundPlayerNode ?? node?.Children.OfType<SoundPlayerNode>().FirstOrDefault();
        }
    }
}
