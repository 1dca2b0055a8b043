using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;

namespace ZALVETIA.Machines.Shared.Slot.Components.StickyIcons
{
    /// <summary>
    /// The icons that stick over the reels (re-spins' sticky icons): made from their scene and laid at a
    /// reel (X) and line (Y) until removed.
    /// </summary>
    public interface IStickyIconController
    {
        Task<T> StickAsync<T>(string id, Point position, CancellationToken token) where T : UiControl, IMovableIcon;

        bool IsExists(Point position);

        IList<Point> ExistingPositions { get; }

        T GetIcon<T>(Point position) where T : UiControl, IMovableIcon;

        IList<T> GetIcons<T>() where T : UiControl, IMovableIcon;

        void RemoveIcons();

        void RemoveIcon(Point position);
    }
}
