using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The icons of a slot with super symbols: the icons scene made into a symbol icon model, each icon by its index
    /// and each of the machine's super symbols (its params' SuperSymbols) by its own, with the icons' sounds.
    /// </summary>
    public class SymbolIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
            return IconModel(new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern));
        }

        /// <summary>The model over the loaded icons and sounds scenes.</summary>
        protected virtual IIconModel IconModel(IIconNameConvention nameConvention)
        {
            return new SymbolIconModel(_icons, _scene, nameConvention, _slotParams.SuperSymbols,
                _slotParams.ResourceConvention.AnimationName);
        }
    }
}
