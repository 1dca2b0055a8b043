/*
 * Runs the progressive bonus game, optionally after an intro animation placed in the scene's popup
 * placeholder. PrepareToShow loads that animation and hooks the exit of its "Anim" state to Show.
 * Start then either triggers the animation or calls Show directly. Show creates the bonus scene
 * and announces it with a completion source that is resolved when the game ends. OnEnded and
 * Dispose detach the animation with deferred removal.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero.Components;
using Evtero.Events;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using Evtero.Ext;


namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    public class Slot68ProgressiveGameComponent : ProgressiveGameComponent
    {
        /// <summary>
        /// Intro animation object, attached under "pb_popup_placeholder" and set to null once it is
        /// detached.
        /// </summary>
        private SceneObject _christmasAnim;
        /// <summary>
        /// True only when the animation was attached and its "Anim" state was found; Start reads it
        /// to decide whether to wait for the animation.
        /// </summary>
        private bool _animHooked;


        public Slot68ProgressiveGameComponent(IResourceFactory resourceFactory, GameComponent gameScene, ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator, SceneVersion version)
            : base(resourceFactory, gameScene, miniGameRequestAsync, prizesQuantity, eventAggregator, version)
        {

        }

        public override void PrepareToShow()
        {
            
            // Reset on every call because each call loads a fresh animation object, and a failed
            // lookup must not leave the flag set from an earlier preparation.
            _animHooked = false;
            _christmasAnim = _resourceFactory.Load<SceneObject>("slot/progressAnim.object");
            var holder = _gameScene.FindById<SceneObject>("pb_popup_placeholder");
            if (holder != null && _christmasAnim != null)
            {
                holder.AddChild(_christmasAnim);
                // If the state is missing, _animHooked stays false and Start falls back to calling
                // Show immediately.
                var state = _christmasAnim.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("Anim");

                if (state != null)
                {
                    // Runs when the animation leaves the "Anim" state: it reports the internal
                    // animation as stopped and only then opens the bonus game.
                    state.Exited += () =>
                    {
                        _eventAggregator.SendMessageAsync(new SlotEvents.InternalAnimation { Started = false } );
                        Show();
                    };
                    _animHooked = true;
                }
            }

            IsPrepared = true;
        }

        public override void Start(double coins)
        {
            // Coins are stored before either branch because Show reads _coins whether it runs now
            // or later from the Exited handler.
            _coins = coins;
            if (_christmasAnim != null && _animHooked)
            {
                _christmasAnim.PostStateMachineEvent("Anim");
            }
            else Show();
        }

        protected override void Show()
        {
            _progressiveGame = new Slot68ProgressiveGame(_prizesQuantity);
            _progressiveGame.Create(_resourceFactory, "progressive_bonus/sceneProgressiveBonus.object", _coins, SceneVersion);
            _progressiveGame.OnEnded += OnEnded;
            _progressiveGame.OnSelection += OnSelection;

            // Passed along with ShowNormalEvent and completed with true by the handler added
            // below, after OnEnded was subscribed.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            _eventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());
            _eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(_progressiveGame.Scene, taskCompletionSource, true));

            _progressiveGame.OnEnded += () => taskCompletionSource.SetResult(true);
            _progressiveGame.Start();
            // Clearing IsPrepared means PrepareToShow must run again before the next Start.
            IsPrepared = false;
        }


        /// <summary>
        /// Only the OnEnded handler is removed; the completion lambda stays attached. The animation
        /// is nulled only if it had a parent, so an unattached animation stays referenced.
        /// </summary>
        protected override void OnEnded()
        {
            _progressiveGame.OnEnded -= OnEnded;

            if (_christmasAnim != null)
            {
                var bufParent = _christmasAnim.Parent;
                if (bufParent != null)
                {
                    bufParent.RemoveChild(_christmasAnim, ComponentRemoveMode.Deffered);
                    _christmasAnim = null;

                }
            } 
            base.OnEnded();
        }

        /// <summary>
        /// Repeats the detach from OnEnded. After OnEnded has already nulled the field, only
        /// base.Dispose does any work here.
        /// </summary>
        public override void Dispose()
        {
            if (_christmasAnim != null)
            {
                var bufParent = _christmasAnim.Parent;
                if (bufParent != null)
                {
                    bufParent.RemoveChild(_christmasAnim, ComponentRemoveMode.Deffered);
                    _christmasAnim = null;

                }
            }
            base.Dispose();
        }
    }
}
