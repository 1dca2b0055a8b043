/*
 * Applies a sticky multiplier to a chest after the chest has collected its values. If a multiplier
 * icon sits at the chest's position, the chest's coin value is multiplied, the multiplier
 * highlights, and the multiplier is then removed so it cannot apply again. Chests without a
 * multiplier are left unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRsWithMultiplier
{
    public class Slot409RsChestFlowWithMultiplierPostProcessor : ISlot409ChestFlowPostProcessor
    {
        private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;

        public Slot409RsChestFlowWithMultiplierPostProcessor(Slot409StickyIconsMultiplierController stickyIconsMultiplierController)
        {
            _stickyIconsMultiplierController = stickyIconsMultiplierController;
        }
        
        public async Task PostProcessAsync(Slot409StickyIconUiControl chest, CancellationToken token)
        {
            var chestIconIndex = chest.IconIndex;
            if (!_stickyIconsMultiplierController.IsExist(chestIconIndex))
            {
                return;
            }

            var multiplierIcon = _stickyIconsMultiplierController.GetIcon(chestIconIndex);
            // Example: a chest holding 40 coins under a multiplier of 3 becomes 120.
            chest.SetValue(chest.CoinsValue * multiplierIcon.MultiplierValue);
            await _stickyIconsMultiplierController.GetIcon(chestIconIndex).HighlightAsync(token);
            // Removal happens only after the highlight completes, so the icon stays in the
            // controller during its animation.
            _stickyIconsMultiplierController.Remove(chestIconIndex);
        }
    }
}
