/*
 * Shows a plug-in package's loading scene and widens its progress bar as loading goes on. The
 * constructor joins the common content manager with the package's, builds the scene, centers it
 * and hooks a frame delegate onto the game's frame pulse. The loader calls Advance with values out
 * of 100, then Done, and each frame the delegate moves the shown progress toward them. Dispose
 * unhooks the delegate and releases the scene and the content manager.
 */
using System;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Loading;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Slots.Common;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// The loading screen of a plug-in whose package holds V1 scenes (the V1 and V2 mini games): the package's
    /// "loading/scene.object" in the slot coordinate system, its "progress" object stretched sideways as loading
    /// advances (as LoadingScreenV2 does with a V2 scene).
    /// </summary>
    public class LoadingScreenV1 : ILoadingScreen, IDisposable
    {
        private readonly SlotsGame m_game;
        private readonly IContentManager m_contentManager;
        private readonly PluginScene m_scene;
        /// <summary>
        /// With a maximum of 100, Advance(50) sets the target to 0.5, and the shown progress climbs
        /// toward it by at most 1 per second.
        /// </summary>
        private readonly LoadingProgress m_progress = new LoadingProgress(100f);
        private readonly Action<float> m_updateLoadingProgressDelegate;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public LoadingScreenV1(SlotsGame game, IContentManager commonContentManager, string packageName)
        {
            m_game = game;
            m_contentManager = CompositeContentManager.Build(game, commonContentManager, packageName);
            var loadingSceneRoot = new SceneBuilder().BuildScene(game, m_contentManager,
                m_contentManager.Load<SceneResource>("loading/scene.object"));

            m_scene = new PluginScene(game);
            m_scene.AddChild(loadingSceneRoot);
            loadingSceneRoot.CenterScene(game);
            loadingSceneRoot.FixSlotCoordinateSystemPosition();

            // Looked up once; a scene without "progress" still loads, and the delegate then scales
            // nothing.
            var progressObject = m_scene.FindById<SceneObject>("progress");
            m_updateLoadingProgressDelegate = dt =>
            {
                // Update takes seconds, so dt is divided by 1000: a 16 ms frame moves the bar by
                // 0.016.
                m_progress.Update(dt / 1000);
                if (progressObject != null)
                {
                    // Only X follows the progress, so the bar grows sideways while Y keeps the
                    // scene's own scale.
                    progressObject.TransformModel.Scale = new Vector2D(m_progress.Progress, progressObject.TransformModel.Scale.Y);
                }
            };
            m_scene.Initialize();
            m_game.FramePulse.FramePulsate += m_updateLoadingProgressDelegate;
        }

        public void Advance(float currentProgress)
        {
            m_progress.Advance(currentProgress);
        }

        public void Done()
        {
            m_progress.Done();
        }

        public void Dispose()
        {
            // Unhooking first stops the delegate from reaching the scene once it is disposed.
            m_game.FramePulse.FramePulsate -= m_updateLoadingProgressDelegate;
            m_scene.Dispose();
            m_contentManager.Dispose();
        }
    }
}
