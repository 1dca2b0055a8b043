/*
 * Sets SpinResult's free-spin count, amount and total all to the selected game's TotalWin cast to
 * int, then runs the base free-spin start with those values already in place.
 */
namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2
{
    using Machines.Slot.ScatterGameSelector;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal abstract class CompatibleScatterGameSelectorComponent : ScatterGameSelectorComponent
    {
        protected override void StartFreeSpins(GameSelected gameSelected, SpinResponse response)
        {
            var winCount = (int)gameSelected.TotalWin;
            SpinResult.freeSpins = winCount;
            SpinResult.freeSpinsAmount = winCount;
            SpinResult.totalFreeSpins = winCount;
            base.StartFreeSpins(gameSelected, response);
        }
    }
}
