/*
 * Builds the three mode controllers for this machine from the scene and the shared reel engine
 * list. Mode 0 shows the base field using "default" and "hide". Modes 1 and 2 show the two
 * free-spin fields using "show2" and "default". Each controller gets the engines whose indexes its
 * Slot158Constants array lists.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Scene.V2;
using ReelsEngine;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    public class Slot158SlotSwitcher : MultiModeSlotSwitcherBase
    {
        private readonly MultiReelEngines _multiReelEngines;
        private readonly SceneObject _scene;

        internal Slot158SlotSwitcher(SceneObject scene, MultiReelEngines multiReelEngines)
        {
            _multiReelEngines = multiReelEngines;
            _scene = scene;
        }

        public override void Initialize()
        {
            var reelEngines = _multiReelEngines.ReelEngines;

            ActivationControllers.Add(new Slot158SlotActivationController(0, new[]
            {
                _scene.FindById("slot_0")
            }, Slot158Constants.OneFieldsEngineIndexes.Select(i => reelEngines[i]).ToArray(), "default", "hide"));


            ActivationControllers.Add(new Slot158SlotActivationController(1, new[]
            {
                _scene.FindById("free_spins_slot1")
            }, Slot158Constants.TwoFieldsEngineIndexes.Select(i => reelEngines[i]).ToArray(), "show2", "default"));

            ActivationControllers.Add(new Slot158SlotActivationController(2, new[]
            {
                _scene.FindById("free_spins_slot2")
            }, Slot158Constants.FourFieldsEngineIndexes.Select(i => reelEngines[i]).ToArray(), "show2", "default"));
        }
    }
}
