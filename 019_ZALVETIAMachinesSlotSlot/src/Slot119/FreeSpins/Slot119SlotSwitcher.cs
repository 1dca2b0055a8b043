using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// Switches between the regular spins' slot (the first engine) and the free spins' slots (the other engines), and
    /// darkens the free spins' slots that are not yet open (the scene's "fs_darkening", an invented id; its states are the
    /// machine's) as the response's game zone and the progress's end tell.
    /// </summary>
    public abstract class Slot119SlotSwitcher
    {
        protected readonly MultiReelEngines _multiReelEngines;
        protected readonly Slot119ProgressiveStateHelper _stateHelper;
        protected readonly SceneObject _fsDarkening;

        protected Slot119SlotSwitcher(SceneObject scene, MultiReelEngines multiReelEngines, Slot119ProgressiveStateHelper stateHelper)
        {
            _multiReelEngines = multiReelEngines;
            _stateHelper = stateHelper;
            _fsDarkening = scene.FindById<SceneObject>("fs_darkening");
        }

        /// <summary>In free spins the free spins' engines play, else the regular spins' one.</summary>
        public void SwitchSlots(bool isFreeSpins)
        {
            for (var engine = 0; engine < _multiReelEngines.ReelEngines.Count; engine++)
            {
                _multiReelEngines.ReelEngines[engine].Active = (engine == 0) != isFreeSpins;
            }
        }

        public abstract void SwitchDarkening(SpinResponse current);

        public abstract void OnEndOfProgressReached();
    }
}
