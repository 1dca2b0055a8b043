/*
 * Builds the Slot117IconModel from the icons scene. It loads the scene by the resource
 * convention's name and runs InitializeIcons on it, then creates the model with a name convention
 * made from the static and anim icon name patterns.
 */
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class Slot117IconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            _icons = _resourceFactory.Load<AbstractNode>(_slotParams.ResourceConvention.IconsSceneName);

            this.InitializeIcons();

            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return new Slot117IconModel(_icons, _scene, nameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
