/*
 * Hosts a plugin's scene inside a screen and keeps the plugin paused while other screens are shown
 * on top of it. Initialize attaches the plugin scene under this screen's own scene object and
 * stores the contest panel used for back handling, while Deinitialize detaches the children again.
 * Each show override pauses the plugin before delegating to the base class. It unpauses the plugin
 * in a finally block once the shown screen's task completes or throws. Back navigation is offered
 * first to the plugin, then the contest panel, then HandleBack, then the base class.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Contests;
using Evtero;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Scene.Components;

namespace ZALVETIA.Common.UserInterface.Plugin
{
    public class PluginScreen : ViewContext, INavigationBackSupport
    {
        private ContestPanel _contestPanel;

        private IPlugin _plugin;
        private readonly SceneObject _sceneObject;

        /// <summary>
        /// When set, this consumes every back press that neither the plugin nor the contest panel
        /// handled, so the base back handling is never reached.
        /// </summary>
        public Action HandleBack;

        public override SceneObject SceneObject => _sceneObject;

        public PluginScreen(IComponentManager componentManager, SlotsGame game) : base(game, null, componentManager)
        {
            _sceneObject = new SceneObject(game);
        }

        public void Initialize(IPlugin plugin, ContestPanel contestPanel)
        {
            _plugin = plugin;
            _contestPanel = contestPanel;

            _sceneObject.AddChild(plugin.Scene as SceneObject);
        }

        /// <summary>
        /// Only the children are detached; _plugin and _contestPanel stay set, so later shows still
        /// pause and resume that same plugin.
        /// </summary>
        public void Deinitialize()
        {
            _sceneObject.RemoveAllChildren();
        }

        /// <summary>
        /// Does nothing before Initialize; otherwise it pauses the plugin and updates its scene
        /// once with zero elapsed time.
        /// </summary>
        public void TryPause()
        {
            if (_plugin == null)
            {
                return;
            }

            _plugin.Pause(true);
            _plugin.Scene.Update(GameTime.Zero);
        }

        public override async Task ShowModalScreen(IScreen screen, Task closeTask)
        {
            TryPause();
            try
            {
                await base.ShowModalScreen(screen, closeTask);
            }
            finally
            {
                if (_plugin != null)
                {
                    _plugin.Pause(false);
                }
            }
        }

        public override async Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Log | Mode.Unique)
        {
            TryPause();
            try
            {
                return await base.ShowModal(sceneObjectHolder, closeTask, addedCallback, mode);
            }
            finally
            {
                if (_plugin != null)
                {
                    _plugin.Pause(false);
                }
            }
        }

        public override async Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, Mode mode = Mode.Log | Mode.Unique)
        {
            TryPause();
            try
            {
                return await base.ShowNormal(sceneObjectHolder, closeTask, addedCallback, mode);
            }
            finally
            {
                if (_plugin != null)
                {
                    _plugin.Pause(false);
                }
            }
        }

        public override bool OnNavigateBack()
        {
            if (_plugin != null && _plugin.OnNavigateBack())
            {
                return true;
            }

            if (_contestPanel != null && _contestPanel.OnNavigateBack())
            {
                return true;
            }

            if (HandleBack != null)
            {
                HandleBack();
                return true;
            }


            return base.OnNavigateBack();
        }
    }
}
