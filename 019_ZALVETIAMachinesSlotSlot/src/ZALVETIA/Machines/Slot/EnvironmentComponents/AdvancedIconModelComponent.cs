using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The slot's icons with a substitute for each cell of the reels (AdvancedIconModel: the substitute icon at
    /// 122 and on, one a cell), which a machine draws over a stopped cell.
    /// </summary>
    public class AdvancedIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new AdvancedIconModel(_icons, _scene, nameConvention, _slotParams);
        }
    }
}
