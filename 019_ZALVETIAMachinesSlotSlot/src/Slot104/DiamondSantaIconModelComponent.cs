/*
 * Creates the game 104 icon model. It loads the icons scene named by the resource convention, lets
 * the base initialize the icons, and builds a name convention from the static and animated name
 * patterns. It then passes the icons scene, the component's scene as the sounds scene, the
 * parameters and the animation name to DiamondSantaIconModel.
 */
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaIconModelComponent : DefaultIconModelComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;

        public DiamondSantaIconModelComponent(DiamondSantaSlotParameters parameters)
        {
            _parameters = parameters;
        }

        protected override IIconModel CreateIconModel()
        {
            _icons = _resourceFactory.Load<SceneObject>(_parameters.ResourceConvention.IconsSceneName);
            InitializeIcons();
            IIconNameConvention nameConvention = new DefaultIconNameConvention(_parameters.ResourceConvention.StaticIconNamePattern, _parameters.ResourceConvention.AnimIconNamePattern);

            // The component's _scene serves as the sounds scene, where the model looks up
            // expanding_sound and big_expanding_sound.
            return new DiamondSantaIconModel(_icons as SceneObject,
                                             _scene as SceneObject,
                                             nameConvention,
                                             _parameters,
                                             _parameters.ResourceConvention.AnimationName);
        }
    }
}
