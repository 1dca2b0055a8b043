using Evtero.Components;
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The slot's icon model over its icons under the ids they are named by (RightIconModel).</summary>
    public class RightIconModelComponent : DefaultIconModelComponent
    {
        /// <summary>The sounds scene.</summary>
        protected GameComponent _soundsScene => _scene;

        /// <summary>The icons' names as the slot's resource convention gives them.</summary>
        protected IIconNameConvention NameConvention => new DefaultIconNameConvention(
            _slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);

        protected override IIconModel CreateIconModel()
        {
            LoadIconScene();
            return new RightIconModel(_icons, _soundsScene, NameConvention, _slotParams.ResourceConvention.AnimationName);
        }

        /// <summary>Loads the icons scene of the slot's scene version and initializes it.</summary>
        protected void LoadIconScene()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
        }
    }
}
