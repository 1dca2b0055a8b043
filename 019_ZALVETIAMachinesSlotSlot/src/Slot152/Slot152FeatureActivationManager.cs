using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.PuzzleFeature;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    /// <summary>
    /// Machine 152's activation manager, as its factory makes it from the start's spin result: the puzzle machines'
    /// manager, whose next collectible level is the lowest the chosen bet has not reached.
    /// </summary>
    public class Slot152FeatureActivationManager : PuzzleFeatureActivationManager
    {
        public Slot152FeatureActivationManager(GameFeatureManager gameFeatureManager, SpinResponse startGameSpinResult)
            : base(gameFeatureManager, startGameSpinResult)
        {
        }
    }
}
