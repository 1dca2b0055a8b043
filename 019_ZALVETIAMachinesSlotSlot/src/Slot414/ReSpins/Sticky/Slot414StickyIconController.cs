/*
 * Keeps the sticky icons for the respin grid by delegating every query and change to the icon
 * movement controller obtained from the movement provider. Nothing is cached here, so each call
 * acts on whichever controller the provider returns at that moment. StickAsync creates an icon
 * through the UI control factory, assigns its position and id, and registers it with the movement
 * controller at that position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky
{
    public class Slot414StickyIconController : IStickyIconController
    {
        private readonly ISlotUiControlFactory _uiControlFactory;
        private readonly ISlot414IconMovementProvider _iconMovementProvider;

        public Slot414StickyIconController(
           ISlotUiControlFactory uiControlFactory,
           ISlot414IconMovementProvider iconMovementProvider)
        {
            _uiControlFactory = uiControlFactory;
            _iconMovementProvider = iconMovementProvider;
        }

        public async Task<T> StickAsync<T>(string id, Point position, CancellationToken token)
            where T : UiControl, IMovableIcon
        {
            // Fetched before the awaited creation, so the icon is added to this controller even if
            // the provider would return a different one afterwards.
            var iconMovementController = _iconMovementProvider.GetIconMovementController();

            var icon = await _uiControlFactory
                .CreateAndInitializeAsync<T>(token, id)
                .WithCancellation(token);

            // Position and Id are set before AddIcon, so the icon is complete when it is
            // registered.
            icon.CurrentPosition = position;
            icon.Id = id;

            iconMovementController.AddIcon(icon, position);
            
            return icon;
        }

        public bool IsExists(Point position)
        {
            return _iconMovementProvider.GetIconMovementController().IsExists(position);
        }

        public IList<Point> ExistingPositions => _iconMovementProvider.GetIconMovementController().ExistingPositions;

        public T GetIcon<T>(Point point) where T : UiControl, IMovableIcon
        {
            // Direct cast: throws InvalidCastException when the stored icon is not of type T.
            return (T)_iconMovementProvider.GetIconMovementController().GetIcon(point);
        }

        public IList<T> GetIcons<T>() where T : UiControl, IMovableIcon
        {
            // Fetches the controller again for each position, so it relies on the provider
            // returning the same controller throughout.
            return _iconMovementProvider.GetIconMovementController().ExistingPositions
                .Select(p => (T)_iconMovementProvider.GetIconMovementController().GetIcon(p)).ToList();
        }

        public void RemoveIcons()
        {
            _iconMovementProvider.GetIconMovementController().RemoveIcons();
        }

        public void RemoveIcon(Point position)
        {
            _iconMovementProvider.GetIconMovementController().RemoveIcon(position);
        }
    }
}
