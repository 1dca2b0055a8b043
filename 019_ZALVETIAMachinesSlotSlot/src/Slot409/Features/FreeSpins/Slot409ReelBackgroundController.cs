using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins
{
    /// <summary>
    /// The reels' background of a game mode: its default state, or its giant one while the free
    /// spins' giant icon stands.
    /// </summary>
    public class Slot409ReelBackgroundController
    {
        private const string BackgroundPattern = "reels_bg_{0}";

        private readonly ISlotSceneProvider _sceneProvider;

        public Slot409ReelBackgroundController(ISlotSceneProvider sceneProvider)
        {
            _sceneProvider = sceneProvider;
        }

        public void ShowDefaultState(int mode) => Show(mode, "default");

        public void ShowGiantState(int mode) => Show(mode, "giant");

        private void Show(int mode, string state)
        {
            _sceneProvider.SlotScene.FindById<ControlNode>(string.Format(BackgroundPattern, mode))?.PostStateMachineEvent(state);
        }
    }
}
