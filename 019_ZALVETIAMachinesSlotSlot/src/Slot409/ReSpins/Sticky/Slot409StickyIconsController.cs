/*
 * Places sticky icons on the re-spin grid for newly landed sticky symbols, after checking that
 * every icon already on screen is still reported by the data provider. Each new position gets a
 * tag-selected icon stuck through the sticky icon controller. The icon's price is then set, the
 * reel cell beneath is cleared and its anim state is started, with all positions running in
 * parallel. Any failure shows an error popup and then ends the flow by throwing
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.DoubleReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    internal class Slot409StickyIconsController : ISlot409StickyIconsController
    {
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;

        private readonly ISlotReSpinsIconSetter _iconsSetter;

        private readonly Slot409StickyPriceProvider _stickyPriceProvider;
        private readonly Slot356StickyIconDataProvider _stickyIconDataProvider;
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot409IconsConfig _iconsConfig;

        public Slot409StickyIconsController(ISlotReSpinsIconSetter iconsSetter,
            Slot409StickyPriceProvider stickyPriceProvider,
            Slot356StickyIconDataProvider stickyIconDataProvider,
            IStickyIconController stickyIconController,
            Slot409IconsConfig iconsConfig,
            IMachineOpenPopupManager machineOpenPopupManager)
        {
            _iconsSetter = iconsSetter;
            _stickyPriceProvider = stickyPriceProvider;
            _stickyIconDataProvider = stickyIconDataProvider;
            _stickyIconController = stickyIconController;
            _iconsConfig = iconsConfig;
            _machineOpenPopupManager = machineOpenPopupManager;
        }

        public async Task StickAndSetUpIconsAsync(CancellationToken token)
        {
            // Runs outside the try block, so a mismatch found here shows the popup once and its
            // OperationCanceledException goes straight to the caller.
            await VerifyAsync(_stickyIconDataProvider.GetAllIconIndexes(), token);

            var tasks = new List<Task>();

            try
            {
                // Only positions not already held by the sticky icon controller come back for
                // placing.
                IList<IconIndex> icons = _stickyIconDataProvider.GetNewIconIndexes(_stickyIconController.ExistingPositions);

                // Null or empty means there is nothing new to stick, so existing icons are left
                // untouched.
                if (icons.IsNullOrEmpty())
                {
                    return;
                }
                
                foreach (var iconIndex in icons)
                {
                    // Checked per icon, so a cancel stops further icons from being started. The
                    // resulting exception is caught below like any other.
                    token.ThrowIfCancellationRequested();
                    tasks.Add(StickAndSetupSingleIconAsync(iconIndex, token).WithCancellation(token));
                }

                await Task.WhenAll(tasks);
            }
            catch (Exception)
            {
                // Every exception, including cancellation, lands here. The popup is shown and the
                // exception is replaced by the OperationCanceledException that the popup helper
                // throws.
                await ShowSomethingWentWrongPopup(token);
            }
        }

        private async Task VerifyAsync(IList<IconIndex> iconIndexes, CancellationToken token)
        {
            // Triggers when any existing sticky position is absent from the provider's full list.
            // For example, existing {(1,2),(3,0)} against reported {(1,2)} leaves (3,0) and opens
            // the popup.
            if (!_stickyIconController.ExistingPositions.Except(iconIndexes.Select(i => i.AsPoint())).IsNullOrEmpty())
            {
                await ShowSomethingWentWrongPopup(token);
            }
        }

        private async Task StickAndSetupSingleIconAsync(IconIndex index, CancellationToken token)
        {
            KeyValuePair<string, IList<int>>? sticky;
            // Symbols whose id belongs to no tag in StickyIconsByTag are skipped without placing
            // anything.
            if (TryGetStickyInfo(index.DrawableIndex, out sticky))
            {
                var icon =
                    await _stickyIconController.StickAsync<Slot409StickyIconUiControl>(sticky.Value.Key, index.AsPoint(), token).WithCancellation(token);
                icon.SetValue(_stickyPriceProvider.GetIconPrice(index.DrawableIndex, index));
                icon.IconIndex = index;
                // Clears the reel symbol at this position once the sticky icon has been placed
                // over it.
                _iconsSetter.SetEmptyIconByPosition(index);
                icon.Anim();
            }
        }

        private bool TryGetStickyInfo(int iconid, out KeyValuePair<string, IList<int>>? info)
        {
            // When nothing matches, FirstOrDefault yields a default pair that is non-null once
            // wrapped, so the null Key check is what detects no match. If an id appears under
            // several tags, the first tag in enumeration order wins.
            info = _iconsConfig.StickyIconsByTag.FirstOrDefault(x => x.Value.Contains(iconid));

            return info.HasValue && info.Value.Key != null;
        }

        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Evtero.Unit, Evtero.Unit>(
                Evtero.Unit.Nothing, token);
            // Always throws after the popup closes, so no caller continues past this helper.
            throw new OperationCanceledException();
        }

        public void RemoveAll()
        {
            _stickyIconController.RemoveIcons();
        }
    }
}
