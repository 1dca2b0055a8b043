using Slots.Common;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.Model.Utils
{
    /// <summary>
    /// What the whole lobby shares: the running game (set by the application as it starts) and the
    /// navigation stack of the views shown.
    /// </summary>
    public static class Static
    {
        public static SlotsGame Game { get; set; }

        public static NavigationStack NavigationStack { get; } = new NavigationStack();
    }
}
