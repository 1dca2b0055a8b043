/*
 * Builds one SymbolIconModel on the first request and returns that same instance for every engine
 * index afterwards.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200IconModelComponentWithoutRecreation : MultiEngineIconModelComponent
    {
        private IIconModel _iconModel;

        protected override IIconModel CreateCurrentIconModel(int engineIndex)
        {
            if (_iconModel == null)
            {
                // engineIndex is ignored, so all engines share whichever model the first call
                // created.
                return _iconModel = new SymbolIconModel(_icons, _scene, _nameConvention, _slotParams.SuperSymbols, _slotParams.ResourceConvention.AnimationName);
            }
            return _iconModel;
        }
    }
}
