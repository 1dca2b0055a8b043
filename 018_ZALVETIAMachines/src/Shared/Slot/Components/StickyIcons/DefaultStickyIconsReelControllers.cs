using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.Components.StickyIcons
{
    /// <summary>
    /// The sticky icons of one engine of a multi-engine grid (a re-spins' row): they stick in its movement
    /// controller's holder, at the grid's reel (X) and line (Y) that the engine's reel mapping covers.
    /// </summary>
    public class DefaultStickyIconsReelController : StickyIconController
    {
        private readonly IMultiEngineReelMapping _reelMapping;

        public DefaultStickyIconsReelController(int engineIndex, ISlotUiControlFactory uiControlFactory,
            IIconMovementController iconMovementController, IMultiEngineReelMapping reelMapping)
            : base(uiControlFactory, iconMovementController)
        {
            EngineIndex = engineIndex;
            _reelMapping = reelMapping;
        }

        public int EngineIndex { get; }

        /// <summary>Whether the position lies on the engine's cells (its mapping's bounds on the grid).</summary>
        public bool Covers(Point position)
        {
            var bounds = _reelMapping.ReelMappings[EngineIndex].Bounds;
            return position.X >= bounds.X && position.X < bounds.X + bounds.Width
                && position.Y >= bounds.Y && position.Y < bounds.Y + bounds.Height;
        }
    }

    /// <summary>
    /// The sticky icons of a grid made of several engines as one: each position goes to the engine's controller that
    /// covers it, and the icons of them all are the grid's.
    /// </summary>
    public class DefaultStickyIconsCompositeReelController : IStickyIconController
    {
        private readonly List<DefaultStickyIconsReelController> _controllers;

        public DefaultStickyIconsCompositeReelController(List<DefaultStickyIconsReelController> controllers)
        {
            _controllers = controllers;
        }

        /// <summary>The controller of the engine, or none where the grid has no such engine.</summary>
        public IStickyIconController GetController(int engineIndex) => _controllers.FirstOrDefault(c => c.EngineIndex == engineIndex);

        public Task<T> StickAsync<T>(string id, Point position, CancellationToken token) where T : UiControl, IMovableIcon =>
            ControllerAt(position).StickAsync<T>(id, position, token);

        public bool IsExists(Point position) => _controllers.Any(c => c.Covers(position) && c.IsExists(position));

        public IList<Point> ExistingPositions => _controllers.SelectMany(c => c.ExistingPositions).ToList();

        public T GetIcon<T>(Point position) where T : UiControl, IMovableIcon => ControllerAt(position).GetIcon<T>(position);

        public IList<T> GetIcons<T>() where T : UiControl, IMovableIcon => _controllers.SelectMany(c => c.GetIcons<T>()).ToList();

        public void RemoveIcons() => _controllers.ForEach(c => c.RemoveIcons());

        public void RemoveIcon(Point position) => ControllerAt(position).RemoveIcon(position);

        private DefaultStickyIconsReelController ControllerAt(Point position) => _controllers.First(c => c.Covers(position));
    }
}
