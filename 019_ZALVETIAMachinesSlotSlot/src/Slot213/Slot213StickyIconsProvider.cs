using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot199.Models;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    /// <summary>
    /// The rocks on the reels as the last response left them: each cell (counted line by line) with its reel, line and the
    /// icon its state shows. States that show no icon are left out.
    /// </summary>
    internal class Slot213StickyIconsProvider
    {
        private readonly Slot213IconsStateProvider _iconsStateProvider;
        private readonly Slot213StickyIconsStateProvider _stickyIconsStateProvider;

        public Slot213StickyIconsProvider(Slot213IconsStateProvider iconsStateProvider, Slot213StickyIconsStateProvider stickyIconsStateProvider)
        {
            _iconsStateProvider = iconsStateProvider;
            _stickyIconsStateProvider = stickyIconsStateProvider;
        }

        public IDictionary<int, PositionState> StickyPositionStates { get; private set; } = new Dictionary<int, PositionState>();

        public void Update(SpinResponse response)
        {
            var reelsCount = response?.ViewReels?.Count ?? 0;
            if (reelsCount == 0)
            {
                return;
            }
            StickyPositionStates = _stickyIconsStateProvider.GetStates(response)
                .Select(state => (position: state.Key, icon: _iconsStateProvider.GetIconState(state.Value)))
                .Where(state => state.icon >= 0)
                .ToDictionary(state => state.position,
                    state => new PositionState(state.position % reelsCount, state.icon, state.position / reelsCount));
        }

        /// <summary>The rocks' cells, in a list of the caller's own.</summary>
        public IList<PositionState> GetIconsPositionsStates()
        {
            return StickyPositionStates.Values.ToList();
        }

        public void Reset()
        {
            StickyPositionStates = new Dictionary<int, PositionState>();
        }
    }
}
