/*
 * Adds an intro popup to machine 40. After the base plugin is created, a start scene is loaded
 * through its own content manager and centred on screen above a fade layer. It stays up until its
 * "anim" state finishes entering. A delayed action then disposes that content manager and removes
 * the popup. Destroy also disposes the content manager, and both paths null the field, so
 * whichever runs first disposes it and the other skips it.
 */
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Input;
using Evtero.Ext.Scene;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Minigame;
	using ZALVETIA.Machines.Shared;
	using Evtero;
	using Evtero.Content;
	using Evtero.Scene.V2;
	using Evtero.Scene.V2.Builders.V2;
	using Evtero.Ext.Utils;
    using Evtero.Actions;
    using Slots.Common.Helpers;
    using Evtero.Fsm;
    using Evtero.Tools;
    using Evtero.AudioPlayers;

    public class VideoSlot40 : VideoSlotPlugin
    {
        private SceneObject _startScene;

        private IContentManager startContentManager;

        public VideoSlot40(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory) : base(game, 40, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            CreateIntroPopup();
        }

        protected virtual void CreateIntroPopup()
        {
            // A separate content manager lets the popup's resources be released on their own
            // without disposing m_contentManager.
            this.startContentManager = CompositeContentManager.Build(this.m_game, this.m_contentManager, this.GetPackageName(), true);
            var scene = new SceneBuilder(this.m_game, this.startContentManager)
                .BuildSceneObject<SceneObject>("root", this.startContentManager.Load<Evtero.Resource.Scene.V2.SceneResource>("slot/popups/start/scene.object"));
            var viewport = this.m_game.RenderContext.DeviceContext.ProjectionState.Description.Planes;
            // Centring example: a 1024-wide viewport and a 600-wide scene give X = (1024 - 600) *
            // 0.5 = 212; Y is centred the same way and then shifted by the viewport's Y.
            scene.TransformModel.Position = new Vector2D((viewport.Width - scene.Size.Width) * 0.5f, (viewport.Height - scene.Size.Height) * 0.5f + viewport.Y);

            AbstractState anim = scene.StateMachine.FindStateById<AbstractState>("anim");

            // Fires once, when the "anim" state's enter action is done, and schedules
            // RemoveStartScreen after a delay of 1000 on the game thread's synchronization
            // context.
            EventUtils.SubscribeFireOnceEvent(
                a => anim.EnterAction.Done += a,
                a => anim.EnterAction.Done -= a,
                () => {
                    Utils.BuildDelayedAction(RemoveStartScreen, 1000, this.m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
                });

            var rect = new FadeSceneObject(this.m_game, 0.8f);
            this._startScene = new SceneObject(this.m_game);
            this._startScene.AddChild(rect);
            this._startScene.AddChild(scene);
            Scene.AddChild(this._startScene);
        }

        private void RemoveStartScreen()
        {
            if (this.startContentManager != null)
            {
                this.startContentManager.Dispose();
                this.startContentManager = null;
            }

            // The content manager is disposed before this check, so it is released even if the
            // plugin was disposed before the delay ran out; only the scene removal is skipped.
            if (IsDisposed)
            {
                return;
            }

            this.Scene.RemoveChild(this._startScene);
            this._startScene = null;
        }

        public override void Destroy()
        {
            if (this.startContentManager != null)
            {
                this.startContentManager.Dispose();
                this.startContentManager = null;
            }

            base.Destroy();
        }
    }
}
