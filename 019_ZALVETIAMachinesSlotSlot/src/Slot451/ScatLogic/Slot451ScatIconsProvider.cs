/*
 * Finds the scatter icons in the current spin's view reels and groups them by icon id for the fly
 * animations.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatIconsProvider
    {
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly IList<int> _scatIcons;

        public Slot451ScatIconsProvider(
            IResponseProvider<Slot451MaasSpinModel> spinModel,
            IList<int> scatIcons)
        {
            _spinModel = spinModel;
            _scatIcons = scatIcons;
        }

        public IList<IconIndex> GetScatIcons()
        {
            return _spinModel.Current.ViewReels.Find(_scatIcons);
        }

        public IEnumerable<IGrouping<int, IconIndex>> GetScatIconsById()
        {
            var scatIcons = GetScatIcons();
            // GroupBy is deferred, so the grouping is redone on each enumeration over the list
            // fetched here; groups keep the order in which their ids first appear.
            return scatIcons.GroupBy(i => i.DrawableIndex);
        }
    }
}
