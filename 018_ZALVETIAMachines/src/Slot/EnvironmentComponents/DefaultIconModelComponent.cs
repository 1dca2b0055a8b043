using Evtero.Components;
using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The slot's icons: its icons scene loaded from the package and made into the icon model the reels draw, with
    /// the icons' sounds from the sounds scene and their win animation, handed to the environment.
    /// </summary>
    public class DefaultIconModelComponent : EnvironmentComponent
    {
        protected IGraphicsSlotParams _slotParams;
        protected IResourceFactory _resourceFactory;

        /// <summary>The sounds scene.</summary>
        protected GameComponent _scene;

        /// <summary>The icons scene.</summary>
        protected GameComponent _icons;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotParams = context.SlotParams;
            _resourceFactory = context.ResourceFactory;
            _scene = context.SoundsScene;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.AnimationName = _slotParams.ResourceConvention.AnimationName;
            MachineEnvironment.IconModel = CreateIconModel();
        }

        protected virtual IIconModel CreateIconModel()
        {
            _icons = ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, _slotParams.ResourceConvention.IconsSceneName,
                _slotParams.SceneVersion);
            InitializeIcons();
            var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new DefaultIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }

        protected void InitializeIcons()
        {
            _icons?.Initialize();
        }

        /// <summary>Frees the icons scene (taken back by ProcessEnvironment).</summary>
        public void ReleaseIcons()
        {
            _icons?.Dispose();
            _icons = null;
        }

        public override void Unload(LoadContext context)
        {
            ReleaseIcons();
            base.Unload(context);
        }
    }
}
