/*
 * Reuses the Slot118 reel sound component. Once the base setup has run, it wraps both the
 * regular-spin and free-spin sound models in Slot132ReelSoundModel instances.
 */
using ZALVETIA.Machines.Slot.Slot.Slot118;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot132
{
    internal class Slot132ReelSoundModelComponent : Slot118ReelSoundModelComponent
    {
        public Slot132ReelSoundModelComponent(Slot118Config customConfig, Slot118GameZoneManager gameZoneManager) : base(
            customConfig, gameZoneManager)
        {
        }

        public override void ProcessEnvironment()
        {
            // Base setup runs first because each wrapper takes the model the environment holds at
            // this point as its inner model.
            base.ProcessEnvironment();
            ((GameEnvironment)MachineEnvironment).RegularSpinSoundModel = _regularSpinSoundModel =
                new Slot132ReelSoundModel(((GameEnvironment)MachineEnvironment).RegularSpinSoundModel,
                    _anticipators,
                    MachineEnvironment.SoundsScene,
                    MachineEnvironment.SlotParams.SceneVersion);

            ((GameEnvironment)MachineEnvironment).FreeSpinSoundModel = _freeSpinSoundModel =
                new Slot132ReelSoundModel(((GameEnvironment)MachineEnvironment).FreeSpinSoundModel,
                    _anticipators,
                    MachineEnvironment.SoundsScene,
                    MachineEnvironment.SlotParams.SceneVersion);
        }
    }
}
