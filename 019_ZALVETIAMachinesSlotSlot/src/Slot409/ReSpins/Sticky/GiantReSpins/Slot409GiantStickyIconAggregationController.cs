/*
 * Makes two sticky icon controllers act as one wide grid. Any position with X greater than the
 * reel count goes to the right controller, shifted left by the reel count. Every other position
 * goes unchanged to the left controller. Calls that act on all icons run on both controllers and
 * join the results, left first, then right.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using Evtero;
using Evtero.Ext;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins
{
    
    public class Slot409GiantStickyIconAggregationController: IStickyIconController
    {
        private readonly int _reelCount;
        private readonly IStickyIconController _giantStickyControllerLeft;
        private readonly IStickyIconController _giantStickyControllerRight;

        /// <summary>
        /// reelCount is the split point between the two halves.
        /// </summary>
        public Slot409GiantStickyIconAggregationController(int reelCount, IStickyIconController giantStickyControllerLeft, IStickyIconController giantStickyControllerRight)
        {
            _reelCount = reelCount;
            _giantStickyControllerLeft = giantStickyControllerLeft;
            _giantStickyControllerRight = giantStickyControllerRight;
        }

        public Task<T> StickAsync<T>(string id, Point position, CancellationToken token) where T : UiControl, IMovableIcon
        {
            return GetControllerByCondition(position).StickAsync<T>(id, GetPosition(position), token);
        }

        public bool IsExists(Point position)
        {
            return GetControllerByCondition(position).IsExists(GetPosition(position));
        }

        /// <summary>
        /// Positions are returned as each inner controller holds them. Right-hand entries stay in
        /// that controller's local coordinates and are not shifted back by reelCount.
        /// </summary>
        public IList<Point> ExistingPositions => _giantStickyControllerLeft.ExistingPositions.Concat(_giantStickyControllerRight.ExistingPositions).ToList();
        
        public T GetIcon<T>(Point position) where T : UiControl, IMovableIcon
        {
            return GetControllerByCondition(position).GetIcon<T>(GetPosition(position));
        }

        public IList<T> GetIcons<T>() where T : UiControl, IMovableIcon
        {
            return _giantStickyControllerLeft.GetIcons<T>().Concat(_giantStickyControllerRight.GetIcons<T>()).ToList();
        }

        public void RemoveIcons()
        {
            _giantStickyControllerLeft.RemoveIcons();
            _giantStickyControllerRight.RemoveIcons();
        }

        public void RemoveIcon(Point position)
        {
            GetControllerByCondition(position).RemoveIcon(GetPosition(position));
        }

        private IStickyIconController GetControllerByCondition(Point point)
        {
            // The comparison is strict. With reelCount 5, X = 5 stays on the left and X = 6 goes
            // right.
            if (point.X > _reelCount)
            {
                return _giantStickyControllerRight;
            }

            return _giantStickyControllerLeft;
        }
        
        private Point GetPosition(Point point)
        {
            if (point.X > _reelCount)
            {
                // Example: with reelCount 5, global X = 7 becomes X = 2 on the right controller,
                // and Y is unchanged.
                return new Point(point.X - _reelCount, point.Y);
            }

            // Left-half positions pass through with the same coordinates.
            return new Point(point.X, point.Y);
        }
    }
}
