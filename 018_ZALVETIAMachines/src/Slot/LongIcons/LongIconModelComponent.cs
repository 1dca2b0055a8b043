/*
 * Loads the icon scene, initialises icons, then creates a LongIconModel from a naming convention
 * made of the static and animated name patterns and the configured long icon list.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.LongIcons
{
    internal class LongIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            // _icons must be assigned here before InitializeIcons runs and before it is passed to
            // the model.
            BuildIcons();
            InitializeIcons();

            IIconNameConvention nameConvention = new DefaultIconNameConvention(
                _slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);

            return new LongIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
        }

        private void BuildIcons()
        {
            _icons = Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
        }
    }
}
