/*
 * Builds the Slot93 icon model. It loads the icons scene and runs InitializeIcons on it, then
 * creates a name convention from the static and animated icon patterns. Finally it passes the long
 * icons and the one configured animation name to the model.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93IconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = _resourceFactory.Load<AbstractNode>(_slotParams.ResourceConvention.IconsSceneName);

            InitializeIcons();

            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);

            return new Slot93IconModel(_icons, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }
    }
}
