/*
 * Creates sticky icons through the slot's control factory and puts them in the movement
 * controller, which holds them by cell. Every query and removal after that goes straight to the
 * movement controller, so this class keeps no list of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;

namespace ZALVETIA.Machines.Shared.Slot.Components.StickyIcons
{
    /// <summary>
    /// Sticks icons through the slot's control factory (the icon's scene, named by its id where the scene's
    /// name takes one) and keeps them in the reels area's movement controller.
    /// </summary>
    public class StickyIconController : IStickyIconController
    {
        private readonly ISlotUiControlFactory _uiControlFactory;
        private readonly IIconMovementController _iconMovementController;

        public StickyIconController(ISlotUiControlFactory uiControlFactory, IIconMovementController iconMovementController)
        {
            _uiControlFactory = uiControlFactory;
            _iconMovementController = iconMovementController;
        }

        public async Task<T> StickAsync<T>(string id, Point position, CancellationToken token) where T : UiControl, IMovableIcon
        {
            // WithCancellation lets the token end the wait, and a cancelled stick throws before
            // the icon is given its id or added.
            var icon = await _uiControlFactory.CreateAndInitializeAsync<T>(token, id).WithCancellation(token);
            // The icon's Id is set to the id it was made with, after the factory has finished.
            icon.Id = id;
            // The icon is registered at its cell only once creation is done, so IsExists and
            // ExistingPositions see it from then on.
            _iconMovementController.AddIcon(icon, position);
            return icon;
        }

        public bool IsExists(Point position) => _iconMovementController.IsExists(position);

        public IList<Point> ExistingPositions => _iconMovementController.ExistingPositions;

        /// <summary>
        /// A direct cast, so an icon at this cell that is not a T throws InvalidCastException.
        /// </summary>
        public T GetIcon<T>(Point position) where T : UiControl, IMovableIcon => (T)_iconMovementController.GetIcon(position);

        /// <summary>
        /// Casts every held icon to T in ExistingPositions order, so icons of mixed types at the
        /// same time make this throw.
        /// </summary>
        public IList<T> GetIcons<T>() where T : UiControl, IMovableIcon =>
            _iconMovementController.ExistingPositions.Select(p => (T)_iconMovementController.GetIcon(p)).ToList();

        public void RemoveIcons() => _iconMovementController.RemoveIcons();

        public void RemoveIcon(Point position) => _iconMovementController.RemoveIcon(position);
    }
}
