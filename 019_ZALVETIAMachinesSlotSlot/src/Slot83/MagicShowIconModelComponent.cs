using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    /// <summary>
    /// The slot's icon model (MagicShowIconModel: the magician's icon with its cloning animations) over the icons
    /// scene, with the slot's name patterns and animation name.
    /// </summary>
    internal class MagicShowIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new MagicShowIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }
    }
}
