/*
 * Wraps a fade component behind IFadeElement, picking one of two implementations by scene version
 * and forwarding draw order and fade level to it. The wrapped component is also exposed as
 * SceneElement so the caller can place it in a scene, and Dispose disposes it.
 */
using System;
using ZALVETIA.Machines.Shared;

using ContentSystem.Scenes;

using Evtero.Components;

using MinigameEngine.Infrastructure.Interface;
using Evtero;
using Evtero.Ext.Scene;

using Slots.Common.Utils;


namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    public class FadeElement : IFadeElement, IDisposable
    {
        private readonly GameComponent _fadeScene;
 
        public FadeElement(Game game, SceneVersion sceneVersion)
        {
            // Only V2 selects FadeSceneObject; every other SceneVersion value falls through to
            // FadeWidgetNode.
            if (sceneVersion == SceneVersion.V2)
            {
                _fadeScene = new FadeSceneObject(game, 0);
            }
            else
            {
                _fadeScene = new FadeWidgetNode(game, 0);
            }
        }

        #region Interface IFadeElement
        public int DrawOrder
        {
            get { return _fadeScene.DrawOrder; }
            set { _fadeScene.DrawOrder = value;  }
        }
        public float Fade
        {
            get { return _fadeScene.GetFade(); }
            set { _fadeScene.SetFade(value); }
        }
        /// <summary>
        /// The same instance that receives DrawOrder and Fade, so setting those properties affects
        /// what the caller has placed in the scene.
        /// </summary>
        public GameComponent SceneElement { get { return _fadeScene; } }
        #endregion

        public void Dispose()
        {
            if (_fadeScene != null)
            {
                _fadeScene.Dispose();
            }
        }
    }
}
