/*
 * Builds the Slot85 icon model: loads the icons scene, runs InitializeIcons on it, creates a name
 * convention from the static and animated name patterns, and hands all of these to
 * KingOfGrillIconModel.
 */
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = _resourceFactory.Load<AbstractNode>(_slotParams.ResourceConvention.IconsSceneName);
            InitializeIcons();
            IIconNameConvention iconNameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new KingOfGrillIconModel(_icons, _scene, iconNameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }
    }
}
