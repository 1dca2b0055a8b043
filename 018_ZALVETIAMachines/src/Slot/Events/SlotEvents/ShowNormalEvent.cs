using System.Threading.Tasks;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>Asks for a slot popup's scene to be shown (over a background when asked); the source completes when it is shown.
        /// A sender may also ask for the buy of free spins to be off while it shows (no part of this build offers that buy).</summary>
        public class ShowNormalEvent
        {
            public ShowNormalEvent(GameComponent sceneObject, TaskCompletionSource<bool> showCompletionSource, bool withBackground = false,
                bool needDisableBuyFreeSpins = false)
            {
                SceneObject = sceneObject;
                ShowCompletionSource = showCompletionSource;
                WithBackground = withBackground;
                NeedDisableBuyFreeSpins = needDisableBuyFreeSpins;
            }

            public GameComponent SceneObject { get; }

            public TaskCompletionSource<bool> ShowCompletionSource { get; }

            public bool WithBackground { get; }

            public bool NeedDisableBuyFreeSpins { get; }
        }
    }
}
