using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot99
{
    /// <summary>
    /// Machine 99's icons: the free-fall icon model (each icon's sound and its explosion's sound), whose explosion
    /// sounds the free-fall action plans play.
    /// </summary>
    internal class Slot99IconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new FreeFallIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }
    }
}
