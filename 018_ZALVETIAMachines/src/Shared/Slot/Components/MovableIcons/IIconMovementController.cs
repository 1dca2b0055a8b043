using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// Keeps the movable icons laid over the reels, one a position (reel X, line Y).
    /// </summary>
    public interface IIconMovementController
    {
        IList<Point> ExistingPositions { get; }

        void AddIcon(IMovableIcon icon, Point position);

        bool IsExists(Point position);

        IMovableIcon GetIcon(Point position);

        void RemoveIcon(Point position);

        void RemoveIcons();
    }
}
