/*
 * Drives a progressive feature whose mini game opens behind a sun and moon animation. The outer
 * component builds the game component on load and subscribes to its end. It also runs again once
 * an extra-win awaiter completes, and it re-reads progress after a bonus. As progress changes, the
 * bar is stretched and a promotion object is moved onto a target node. The game component attaches
 * the animation in PrepareToShow and plays it in Start. The sun and moon nodes stay hidden while
 * it runs, and Show is called only when it exits. OnEnded restores them and detaches the
 * animation.
 */
using System;

using Evtero;
using Evtero.Graphics;
using Evtero.Ext;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

using Slots.Common;
using Slots.Common.Machines;

using ZALVETIA.Machines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Events;

using ContentSystem.Scenes;

using Evtero.Scene.V3;


namespace ZALVETIA.Machines.Slot.Slot.Slot54
{
	public class Slot54ProgressiveComponent : ProgressiveComponent, IListener<SlotEvents.BonusFinished>
	{
		public Slot54ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjSceneName, int specialIconId, int prizesQuantity)
			: base(nameConvention, flyingObjSceneName, specialIconId, prizesQuantity)
		{
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			// The end handler is attached right after construction, so the mini game's end reaches
			// OnGameEnded on this component.
			this._progressiveGameComponent = new Slot54ProgressiveGameComponent(_resourceFactory, _gameScene, context.DoScatterRequestAsync, _prizesQuantity, context.EventAggregator, context.SlotParams.SceneVersion);
			this._progressiveGameComponent.OnGameEnded += OnGameEnded;
            (this._gameScene as GraphicsSlotGame<BaseReelsGame>).ExtraWinGained += OnExtraWinGained;
		}

        /// <summary>
        /// Because this is async void, Run starts only after the awaiter completes, and it is
        /// passed no awaiter of its own.
        /// </summary>
        private async void OnExtraWinGained(Awaiter awaiter, ExtraWinType extraWin, LevelChangedEventArgs args)
        {
            await awaiter;
            this.Run(null);
        }

        /// <summary>
        /// The order matters: the feature is re-enabled and the holder reset before the current
        /// spin result, converted to a response, is parsed again.
        /// </summary>
        public void Handle(SlotEvents.BonusFinished message)
        {
            this._isEnabled = true;
            this._progressHolder.Initialize();
            this.ParseProgressState(this.SpinResult.ToSpinResponse());
        }

		protected override void UpdateProgress(float progress)
		{
			if (_progressBar != null)
			{
				// Only the X scale follows progress and Y is kept, so a progress of 0.5 gives an X
				// scale of 0.5 whatever the height.
				this._progressBar.GetTransformModel().Scale = new Vector2D(progress, this._progressBar.GetTransformModel().Scale.Y);
				var parent = this._promotionObj?.GetParent();
				if (this._targetPos != null)
				{
					// Both nodes are updated with zero elapsed time before their transforms are
					// read, so the position below is computed from their current state.
					parent.Update(GameTime.Zero);
					this._targetPos.Update(GameTime.Zero);
					// The target's world position is turned into the parent's local space, so the
					// promotion object lands on the target on screen.
					this._promotionObj.GetTransformModel().Position = parent.GetTransformModel().InvertTransformVector(this._targetPos.GetTransformModel().WorldTransform.Position);
				}
			}
		}

		public override void Unload(LoadContext context)
		{
			// The unsubscribe happens before base.Unload and is skipped when no scene was set.
			if(this._gameScene != null)
			{
				(this._gameScene as GraphicsSlotGame<BaseReelsGame>).ExtraWinGained -= OnExtraWinGained;
			}

			base.Unload(context);
		}
	}

    /// <summary>
    /// Adds a sun and moon transition in front of the progressive mini game and keeps those two
    /// nodes hidden while the transition plays.
    /// </summary>
    public class Slot54ProgressiveGameComponent : ProgressiveGameComponent
    {
        private AbstractNode _sun;
        private AbstractNode _moon;
        private ControlNode _moonSunAnim;

        public Slot54ProgressiveGameComponent(IResourceFactory resourceFactory, GameComponent gameScene, ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator, SceneVersion version)
            : base(resourceFactory, gameScene, miniGameRequestAsync, prizesQuantity, eventAggregator, version)
        {
        }

        public override void PrepareToShow()
        {
            // The `as` cast yields null if the loaded object is not a ControlNode; every later use
            // checks for that.
            this._moonSunAnim = this._resourceFactory.Load<AbstractNode>("slot/progressAnim.object") as ControlNode;
            this._sun = _gameScene.FindById<AbstractNode>("Sun");
            this._moon = _gameScene.FindById<AbstractNode>("Moon");
            var animationHolder = _gameScene.FindById<AbstractNode>("animation_holder");
            // The animation is attached only when both the holder and the object exist; otherwise
            // Start falls back to calling Show directly.
            if (animationHolder != null && this._moonSunAnim != null)
            {
                animationHolder.AddChild(this._moonSunAnim);
                var anim = this._moonSunAnim.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("Anim");
                if (anim != null)
                {
                    // While the animation plays, the static sun and moon are hidden so they do not
                    // show through it.
                    anim.Entering += () => 
                    {
                        if (this._sun != null)
                        {
                            this._sun.Visible = false;
                        }
                        if (this._moon != null)
                        {
                            this._moon.Visible = false;
                        }
                    };
                    // Show is deferred until the animation exits, and the InternalAnimation
                    // message with Started false goes out just before it.
                    anim.Exited += () =>
                    {
                        this._eventAggregator.SendMessageAsync<SlotEvents.InternalAnimation>(new SlotEvents.InternalAnimation() { Started = false });
                        Show();
                    };
                }
            }
            // This is set even when no animation or "Anim" state was found, because Start copes
            // with either case.
            this.IsPrepared = true;
        }

        public override void Start(double coins)
        {
            // The coins are stored before either branch, so they are available whether Show runs
            // now or after the animation.
            this._coins = coins;
            // These checks match what PrepareToShow set up. Posting "Anim" fires the Entering and
            // Exited handlers, and Exited ends in Show.
            if (this._moonSunAnim != null && this._moonSunAnim.Parent != null && this._moonSunAnim.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("Anim") != null)
            {
                this._moonSunAnim.PostStateMachineEvent("Anim");
            }
            else
            {
                this.Show();
            }
        }

        protected override void OnEnded()
        {
            // The handler is detached first, so a later end of the same game does not run this
            // cleanup again.
            this._progressiveGame.OnEnded -= OnEnded;

            // This restores the visibility that the animation's Entering handler turned off.
            if (this._sun != null)
            {
                this._sun.Visible = true;
            }
            if (this._moon != null)
            {
                this._moon.Visible = true;
            }

            if (this._moonSunAnim != null)
            {
                // The reference is cleared only when the node was attached. After that, a later
                // Start takes the direct Show path unless PrepareToShow loads the animation again.
                var parent = this._moonSunAnim.Parent;
                if (parent != null)
                {
                    parent.RemoveChild(this._moonSunAnim);
                    this._moonSunAnim = null;
                }
            }

            base.OnEnded();
        }

        /// <summary>
        /// This repeats the detach done in OnEnded, for the case where the component is disposed
        /// before the game ends.
        /// </summary>
        public override void Dispose()
        {
            this._sun = null;
            this._moon = null;
            if (this._moonSunAnim != null)
            {
                var parent = this._moonSunAnim.Parent;
                if (parent != null)
                {
                    parent.RemoveChild(this._moonSunAnim);
                    this._moonSunAnim = null;
                }
            }

            base.Dispose();
        }
    }
}
