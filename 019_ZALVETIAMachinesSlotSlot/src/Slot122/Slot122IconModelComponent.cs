/*
 * Creates each engine's icon model as a SymbolIconModel that uses that engine's own super-symbol
 * list and a single animation name taken from the resource convention; the other constructor
 * arguments are shared across all engines.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122IconModelComponent : MultiEngineIconModelComponent
    {
        #region Methods
        protected override IIconModel CreateCurrentIconModel(int engineIndex)
        {
            var multiSlotParams = _slotParams as MultiEngineSlotParams;

            return new SymbolIconModel(_icons, _scene, _nameConvention, multiSlotParams.Params[engineIndex].SuperSymbols, new[] { _resourceConvention.AnimationName });
        }
        #endregion
    }
}
