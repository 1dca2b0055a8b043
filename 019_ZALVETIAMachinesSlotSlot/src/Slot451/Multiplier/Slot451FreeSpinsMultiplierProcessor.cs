/*
 * Passes the multiplier bowl's milestone data from SlotBowlDataProvider on to the multiplier
 * display controller, as totals or as state changes. Every lookup uses the key "multiplier", the
 * same string the bowl module uses for its multiplier bowl.
 */
using ZALVETIA.Machines.Shared.Slot.BowlProgression;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier
{
    public class Slot451FreeSpinsMultiplierProcessor
    {
        private readonly Slot451FreeSpinsMultiplierController _multiplierController;
        private readonly SlotBowlDataProvider _bowlDataProvider;

        public Slot451FreeSpinsMultiplierProcessor(
            Slot451FreeSpinsMultiplierController multiplierController,
            SlotBowlDataProvider bowlDataProvider
        )
        {
            _multiplierController = multiplierController;
            _bowlDataProvider = bowlDataProvider;
        }

        public void WinIfNeeded()
        {
            // The win state plays only when the provider reports that multiplier progress should
            // update; otherwise the call does nothing.
            if (!_bowlDataProvider.ShouldUpdateProgress("multiplier"))
            {
                return;
            }
            
            Win();
        }

        public void Win() => _multiplierController.Win();

        public void Static() => _multiplierController.Static();

        public void Default() => _multiplierController.Default();

        public void SetMultiplier()
        {
            var milestoneUpdates = _bowlDataProvider.GetMilestonesForUpdate();
            // With no pending update for the multiplier, the displayed text stays as it is.
            if (!milestoneUpdates.TryGetValue("multiplier", out var milestoneUpdateModel))
                return;

            _multiplierController.SetMultiplier(milestoneUpdateModel.Total.ToString());
        }
        
        public void SetInitMultiplier()
        {
            // Unlike SetMultiplier, this does not check for a missing entry; Total is read
            // directly from the returned model, so a null result would throw.
            var milestoneUpdates = _bowlDataProvider.GetCurrentMilestoneStateItemModel("multiplier");
            
            _multiplierController.SetMultiplier(milestoneUpdates.Total.ToString());
        }

        /// <summary>
        /// Resets the display to "1x".
        /// </summary>
        public void SetDefaultMultiplier() => _multiplierController.SetMultiplier(1.ToString());
    }
}
