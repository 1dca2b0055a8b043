using Evtero;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// One row of a special icon panel: its index, the count of its icons and its bounds on screen.
    /// </summary>
    public interface ISpecialIconItemController
    {
        int Index { get; }
        int IconsCount { get; set; }
        Rectangle Bounds { get; }
    }
}
