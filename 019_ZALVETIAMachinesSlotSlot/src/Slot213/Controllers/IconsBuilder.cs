using ContentSystem.Scenes;
using Evtero.Components;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    /// <summary>
    /// Loads an overlay icon's scene of the slot's scene version from the package (213's rocks: one scene an icon, its path
    /// invented: no file names it).
    /// </summary>
    internal class IconsBuilder
    {
        private const string IconScenePath = "slot/overlay_icons/icon_{0}.object";
        private readonly IResourceFactory _resourceFactory;
        private readonly SceneVersion _sceneVersion;

        public IconsBuilder(IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            _resourceFactory = resourceFactory;
            _sceneVersion = sceneVersion;
        }

        public GameComponent Build(int icon)
        {
            return ZALVETIA.Machines.Shared.Utils.Load(_resourceFactory, string.Format(IconScenePath, icon), _sceneVersion);
        }
    }
}
