/*
 * Builds this slot's icon model. It loads the icons scene named by the resource convention, runs
 * InitializeIcons, makes a name convention from the static and animated name patterns, and passes
 * these with the single configured animation name to WildMonkeysIconModel.
 */
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysIconModelComponent : ZALVETIA.Machines.Slot.EnvironmentComponents.DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = _resourceFactory.Load<Evtero.Scene.V3.AbstractNode>(_slotParams.ResourceConvention.IconsSceneName);
            InitializeIcons();

            var nameConvention = new DefaultIconNameConvention(
                _slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);

            var iconModel = new WildMonkeysIconModel(_icons as Evtero.Scene.V3.AbstractNode, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);

            return iconModel;
        }
    }
}
