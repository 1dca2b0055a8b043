/*
 * Supplies the current list of multiplier models. It prefers the latest spin response and falls
 * back to the start-game response.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins
{
    public class Slot409MultiplierProvider
    {
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot409MultiplierProvider(IResponseProvider<Slot409MaasSpinModel> spinModel, IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _startModel = startModel;
        }

        /// <summary>
        /// Returns the spin model's multipliers when both the spin model and its Multipliers are
        /// non-null, otherwise the start-game model's, otherwise a new empty list, so callers never
        /// receive null. The start-game Current itself is dereferenced without a null check.
        /// </summary>
        public IList<Slot409MultiplierModel> GetAllIconIndexes()
        {
            return _spinModel.Current?.Multipliers?.MultiplierModels ??
                   _startModel.Current.Multipliers?.MultiplierModels ?? new List<Slot409MultiplierModel>();
        }
    }
}
