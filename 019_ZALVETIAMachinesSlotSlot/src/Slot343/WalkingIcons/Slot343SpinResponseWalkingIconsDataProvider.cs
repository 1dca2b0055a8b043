/*
 * Returns the view-reel positions of the configured icon ids in the current spin response. Only
 * entries whose Line is 0 are kept.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.WalkingIcons
{
    public class Slot343SpinResponseWalkingIconsDataProvider : Shared.Slot.WalkingIcons.IWalkingIconsDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<int> _iconIds;

        public Slot343SpinResponseWalkingIconsDataProvider(IResponseProvider<SpinResponse> responseProvider, IList<int> iconIds)
        {
            _responseProvider = responseProvider;
            _iconIds = iconIds;
        }

        public IList<IconIndex> GetData()
        {
            // Reads the response provider's Current on each call, so the result follows the latest
            // response. The ids passed to the constructor are searched each time.
            return _responseProvider.Current.ViewReels.Find(_iconIds).Where(i => i.Line == 0).ToList();
        }
    }
}
