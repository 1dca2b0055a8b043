/*
 * Finds the grid positions of the configured scatter icon ids. Once a spin response exists it
 * searches that response's view reels. Before any spin it falls back to the start-game response.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Scat
{
    public class Slot424ScatIconsDataProvider : ISlotIconsDataProvider
    {
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private readonly IList<int> _scatIcons;

        public Slot424ScatIconsDataProvider(IResponseProvider<Slot424MaasSpinModel> spinModel, IList<int> scatIcons, IResponseProvider<Slot424MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _scatIcons = scatIcons;
            _startModel = startModel;
        }

        public IList<IconIndex> GetIcons()
        {
            // The start-game reels are transposed before the search, while spin reels are searched
            // as they are.
            return _spinModel.Current != null ? _spinModel.Current.ViewReels.Find(_scatIcons) : _startModel.Current.ViewReels.Transpose().Find(_scatIcons);
        }
    }
}
