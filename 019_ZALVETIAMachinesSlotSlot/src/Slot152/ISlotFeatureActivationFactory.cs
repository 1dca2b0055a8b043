/*
 * Creates the Slot152 feature activation manager from the game feature manager and the spin
 * response that starts the game.
 */
using ZALVETIA.Machines.Managers;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    public interface ISlotFeatureActivationFactory
    {
        Slot152FeatureActivationManager Create(GameFeatureManager gameFeatureManager, SpinResponse startGameSpinResult);
    }
}
