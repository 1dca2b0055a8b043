using System.Collections.Generic;
using System.Linq;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.DoubleReSpins.Sticky
{
    /// <summary>
    /// The re-spins' sticky icons on the view: the cells of the last spin (or, before any, of the game's start)
    /// that hold one of the sticky icons, and those of them not yet stuck.
    /// </summary>
    public class Slot356StickyIconDataProvider
    {
        private readonly IList<int> _stickyIconIndexes;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IStartGameResponseProvider _startGameResponseProvider;

        public Slot356StickyIconDataProvider(IList<int> stickyIconIndexes, IResponseProvider<SpinResponse> spinResponseProvider,
            IStartGameResponseProvider startGameResponseProvider)
        {
            _stickyIconIndexes = stickyIconIndexes;
            _spinResponseProvider = spinResponseProvider;
            _startGameResponseProvider = startGameResponseProvider;
        }

        public IList<IconIndex> GetAllIconIndexes()
        {
            var viewReels = _spinResponseProvider.Current?.ViewReels ?? _startGameResponseProvider.Response?.SpinResponse?.ViewReels;
            return viewReels == null ? new List<IconIndex>() : viewReels.Find(_stickyIconIndexes);
        }

        public IList<IconIndex> GetNewIconIndexes(IList<Point> existingPositions)
        {
            return GetAllIconIndexes().Where(icon => !existingPositions.Contains(icon.AsPoint())).ToList();
        }
    }
}
