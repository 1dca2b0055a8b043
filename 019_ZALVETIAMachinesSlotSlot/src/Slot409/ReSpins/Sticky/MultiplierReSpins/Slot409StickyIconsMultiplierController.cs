/*
 * Sticks a multiplier icon and a matching frame icon for every multiplier model the provider
 * returns. All of them are started together and awaited as one. Cancellation reaches the caller
 * unchanged. Any other failure opens the error popup and then ends in an
 * OperationCanceledException, so callers see cancellation in both cases. IsExist, GetIcon and
 * GetIcons look only at the multiplier controller, while removal clears both controllers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;
using Evtero;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins
{
    public class Slot409StickyIconsMultiplierController
    {
        private readonly Slot409MultiplierProvider _multiplierProvider;
        private readonly IStickyIconController _stickyFrameIconController;
        private readonly IStickyIconController _stickyMultiplierIconController;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        
        public Slot409StickyIconsMultiplierController(Slot409MultiplierProvider multiplierProvider, IStickyIconController stickyFrameIconController,
            IStickyIconController stickyMultiplierIconController, IMachineOpenPopupManager machineOpenPopupManager)
        {
            _multiplierProvider = multiplierProvider;
            _stickyFrameIconController = stickyFrameIconController;
            _stickyMultiplierIconController = stickyMultiplierIconController;
            _machineOpenPopupManager = machineOpenPopupManager;
        }
        
        public bool IsExist(IconIndex iconIndex)
        {
            return _stickyMultiplierIconController.IsExists(iconIndex.AsPoint());
        }

        public async Task StickAndSetUpIconsAsync(CancellationToken token)
        {
            try
            {
                var models = _multiplierProvider.GetAllIconIndexes();
                // A null or empty model list returns quietly: no icons and no popup.
                if (models.IsNullOrEmpty())
                {
                    return;
                }

                var tasks = new List<Task>();
                foreach (var model in models)
                {
                    // Checked before each model is scheduled. Tasks started for earlier models
                    // keep running while the exception goes to the catch below.
                    token.ThrowIfCancellationRequested();

                    //Multiplier icons
                    tasks.Add(StickAndSetupSingleMultiplierIconAsync(model, token).WithCancellation(token));
                    //Frames icons
                    tasks.Add(StickAndSetupSingleFrameIconAsync(model, token).WithCancellation(token));
                }

                // All multiplier and frame icons finish together. Cancellation reaches the caller;
                // any other exception shows the error popup.
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                await ShowSomethingWentWrongPopup(token);
            }
        }

        public Slot409MultiplierUiControl GetIcon(IconIndex iconIndex)
        {
            return _stickyMultiplierIconController.GetIcon<Slot409MultiplierUiControl>(iconIndex.AsPoint());
        }

        public IList<Slot409MultiplierUiControl> GetIcons()
        {
            return _stickyMultiplierIconController.GetIcons<Slot409MultiplierUiControl>();
        }

        private async Task StickAndSetupSingleMultiplierIconAsync(Slot409MultiplierModel model, CancellationToken token)
        {
            // An empty id is passed for the resource, and the model's IconIndex gives the
            // position.
            var icon = await _stickyMultiplierIconController.StickAsync<Slot409MultiplierUiControl>(string.Empty, model.IconIndex.AsPoint(), token).WithCancellation(token);

            // The value and index are set before Show, so the icon appears with its text and
            // position already in place.
            icon.SetMultiplierValue(model.Value);
            icon.IconIndex = model.IconIndex;
            icon.Show();
        }

        private async Task StickAndSetupSingleFrameIconAsync(Slot409MultiplierModel model, CancellationToken token)
        {
            // The frame is stuck at the same position as its multiplier, through the frame
            // controller.
            var icon = await _stickyFrameIconController.StickAsync<Slot409StickyFrameUiControl>(string.Empty, model.IconIndex.AsPoint(), token).WithCancellation(token);

            icon.IconIndex = model.IconIndex;
            icon.Show();
        }
        
        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(Unit.Nothing,
                token, blockActionCommandType: Slots.Common.BlockingAction.BlockingActionCommandType.POPUP, shouldBlock: true,
                source: Slots.Common.BlockingAction.BlockingActionSource.UNCANCLEAR_SYSTEM);
            // Turning the failure into cancellation after the popup makes the caller stop the flow
            // as it would on a cancel.
            throw new OperationCanceledException();
        }

        public void Remove(IconIndex iconIndex)
        {
            _stickyMultiplierIconController.RemoveIcon(iconIndex.AsPoint());
            // Removes from both controllers, so a multiplier and its frame go together.
            _stickyFrameIconController.RemoveIcon(iconIndex.AsPoint());
        }

        public void RemoveAll()
        {
            _stickyMultiplierIconController.RemoveIcons();
            _stickyFrameIconController.RemoveIcons();
        }
    }
}
