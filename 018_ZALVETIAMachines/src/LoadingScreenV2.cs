/*
 * Builds a loading scene from the "loading" content node and drives its progress bar from the
 * game's frame pulse. The constructor loads the scene, wraps it in a PluginScene and subscribes a
 * per-frame delegate that updates a LoadingProgress and stretches the "progress" object to match.
 * Advance and Done only feed LoadingProgress, and the bar follows on later frames. Dispose has to
 * run to unsubscribe that delegate, dispose the scene and release the content node.
 */
using ContentSystem;
using ZALVETIA.Machines.Loading;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Slots.Common;
using System;
using Slots.Common.Machines;
using XLog;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// 加載界面
    /// </summary>
    public class LoadingScreenV2 : ILoadingScreen, IDisposable
    {
        static readonly Logger Log = LogManager.Default.GetLogger(typeof(LoadingScreenV2).Name);

        private readonly SlotsGame m_game;
        private PluginScene m_scene;
        private LoadingProgress m_progress;
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate instance that the constructor added
        /// to FramePulsate.
        /// </summary>
        private Action<float> m_updateLoadingProgressDelegate;
        /// <summary>
        /// Held here so Dispose can release the node the scene was loaded from.
        /// </summary>
        private ContentNode _contentNode;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public LoadingScreenV2(SlotsGame game, IContentProvider contentProvider)
        {
            m_game = game;
            _contentNode = contentProvider.Get("loading");
            ConstructV2(_contentNode.ContentManager);
            // This has to come after ConstructV2, because the delegate is created there;
            // subscribing earlier would add a null handler.
            m_game.FramePulse.FramePulsate += m_updateLoadingProgressDelegate;
        }
        private void ConstructV2(IHierarchicContentManager contentManager)
        {
            var loadingSceneRoot = contentManager.Load<SceneObject>("scene.object");

            m_scene = new PluginScene(m_game);
            m_scene.AddChild(loadingSceneRoot);

            // Zeroes the X origin and keeps Y before the scene is centered and its position fixed.
            loadingSceneRoot.TransformModel.Origin = new Vector2D(0, loadingSceneRoot.TransformModel.Origin.Y);
            loadingSceneRoot.CenterScene(m_game);
            loadingSceneRoot.FixSlotCoordinateSystemPosition();

            // Can be null when the scene has no "progress" object; the delegate then still updates
            // LoadingProgress but moves nothing.
            SceneObject progressObject = m_scene.FindById<SceneObject>("progress");
            m_progress = new LoadingProgress(100f);

            m_updateLoadingProgressDelegate = (dt) =>
            {
                // Divides the frame time by 1000 before passing it on, so a 16 frame step becomes
                // 0.016.
                m_progress.Update(dt / 1000);

                if (progressObject != null)
                {
                    // Only the X scale follows Progress and Y is kept, so the bar grows
                    // horizontally.
                    progressObject.TransformModel.Scale = new Vector2D(
                       m_progress.Progress, progressObject.TransformModel.Scale.Y);
                }
            };

            (m_scene as GameComponent).Initialize();
        }

        #region ILoadingScreen Members
        public void Advance(float currentProgress)
        {
            m_progress.Advance(currentProgress);
        }

        public void Done()
        {
            m_progress.Done();
        }
        #endregion ILoadingScreen Members

        #region IDisposable Members

        public void Dispose()
        {
            m_game.FramePulse.FramePulsate -= m_updateLoadingProgressDelegate;
            (m_scene as GameComponent).Dispose();
            _contentNode?.Dispose();
        }

        #endregion IDisposable Members
    }
}
