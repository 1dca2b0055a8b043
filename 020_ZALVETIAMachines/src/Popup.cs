using System;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Content;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// The older machines' popups (pay table, bonus recovery, free spins results): the scene its config names, read
    /// from the slot's package (or from the lobby's content, in its newer form), in the scene 2.0 form when the config
    /// says so and the first form otherwise. Its close button, or the player's back, closes it: Close tells the slot, which removes
    /// its scene and disposes it.
    /// </summary>
    public class Popup : IDisposable
    {
        protected readonly PopupConfig _config;

        /// <summary>The popup's scene as loaded.</summary>
        protected readonly GameComponent _scene;

        public event Action<CloseReason> Close;

        public Popup(SlotsGame game, IContentManager commonContentManager, PopupConfig config, SceneObject container = null)
        {
            Game = game;
            _config = config;
            ContentManager = config.IsSceneFromLobbyPackage
                ? commonContentManager
                : CompositeContentManager.Build(game, commonContentManager, config.Package, true);
            // A scene of the lobby's package is in the lobby's newer form (a node, as the bonus recovery's popup reads it).
            _scene = config.IsSceneFromLobbyPackage
                ? ContentManager.Load<Evtero.Scene.V3.AbstractNode>(config.SceneFile)
                : IsV2Scene
                ? new Evtero.Scene.V2.Builders.V2.SceneBuilder(game, ContentManager)
                    .BuildSceneObject<SceneObject>("root", ContentManager.Load<Evtero.Resource.Scene.V2.SceneResource>(config.SceneFile))
                : new Evtero.Scene.V1.Builders.V1.SceneBuilder()
                    .BuildScene(game, ContentManager, ContentManager.Load<Evtero.Resource.Scene.V1.SceneResource>(config.SceneFile));
            var closeButton = string.IsNullOrEmpty(config.CloseBtnName) ? null : _scene.FindById(config.CloseBtnName);
            // A first-form (V1) button tells its click as the release that ends its press.
            if (closeButton is Evtero.Scene.V1.Widgets.AbstractButton firstFormButton)
                firstFormButton.Up += (button, begin, end) => FireClose();
            else
                closeButton?.SubscribeOnClicked(() => FireClose());
            container?.AddChild(_scene);
        }

        public SlotsGame Game { get; }

        /// <summary>The content the popup's scene and its pictures come from.</summary>
        public IContentManager ContentManager { get; }

        /// <summary>Whether the scene is in the scene 2.0 form (its buttons change by their states).</summary>
        public bool IsV2Scene => !string.IsNullOrEmpty(_config.SceneV2);

        /// <summary>The scene the slot shows over itself.</summary>
        public virtual SceneObject Scene => _scene as SceneObject;

        /// <summary>Readies the scene before it is shown.</summary>
        public virtual void Initialize()
        {
            _scene.Initialize();
        }

        /// <summary>The scene has been put over the slot.</summary>
        public virtual void SceneAdded()
        {
        }

        /// <summary>Sets the scene 2.0 buttons' states once it is shown.</summary>
        public virtual void UpdateState()
        {
        }

        /// <summary>The sound the slot plays while the popup is open; none by default.</summary>
        public virtual string GetNameSound()
        {
            return string.Empty;
        }

        /// <summary>The player's back closes the popup.</summary>
        public virtual void Back()
        {
            FireClose(CloseReason.ByBack);
        }

        protected void FireClose(CloseReason reason = CloseReason.Default)
        {
            Close?.Invoke(reason);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close = null;
                _scene.Dispose();
            }
        }
    }
}
