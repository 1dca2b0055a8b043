/*
 * Chooses the next bet id that raises the collectible level by comparing the game feature
 * manager's current feature value with the bet values of two activation bet ids, checked in a
 * fixed order.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.PuzzleFeature;

namespace ZALVETIA.Machines.Slot.Slot.Slot185.Progress
{
    public class Slot185FeatureActivationManager : PuzzleFeatureActivationManager
    {
        public Slot185FeatureActivationManager(
            GameFeatureManager gameFeatureManager, 
            SpinResponse startGameSpinResult) :  base(gameFeatureManager, startGameSpinResult)
        {
        }

        protected override int GetNextCollectibleLevelBetId()
        {
            // Stays -1 when the feature value already equals or exceeds both bet values.
            int nextBetId = -1;

            // With bet values 5 and 10, a value of 3 yields the first id and 7 the second.
            if (_gameFeatureManager.FeatureValue < _gameFeatureManager.GetBetValue(_activationBets.MoreCollectibleBetId))
            {
                nextBetId = _activationBets.MoreCollectibleBetId;
            }
            else if (_gameFeatureManager.FeatureValue < _gameFeatureManager.GetBetValue(_activationBets.MaxCollectibleBetId))
            {
                nextBetId = _activationBets.MaxCollectibleBetId;
            }

            return nextBetId;
        }
    }
}
