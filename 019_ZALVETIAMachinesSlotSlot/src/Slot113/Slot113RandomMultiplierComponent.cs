/*
 * Plays the random multiplier feature around a winning spin in two phases. CreateAnimationActions,
 * when the response carries a random multiplier outside free spins, wraps the base animation in a
 * sequence that disables controls, opens the door and fires one shot per multiplier step from x2
 * up to the received value. Run, called later with the stopped response, counts up the
 * unmultiplied win, flies the last shown multiplier object to the footer win text, counts up to
 * the full win and enables controls again. Both phases share _lastMultiplierFlyObject and
 * _flyObjectInitialPosition, so CreateAnimationActions must run before Run for the fly to use the
 * right object.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Utils;
using Evtero.Utils;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using ZALVETIA.Machines.Slot.Components;

    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Scene.V2;

    #endregion

    internal class Slot113RandomMultiplierComponent : Slot113BaseWildComponent, IRunnerComponent
    {
        #region Constants

        /// <summary>
        /// Duration in milliseconds of each win count-up in the footer.
        /// </summary>
        private const int WIN_COUNTING_TIME = 1000;

        #endregion


        #region Fields

        private SceneObject _randomMultiplierObject;

        private SceneObject _multiplierFlyObject;

        /// <summary>
        /// Child of _multiplierFlyObject from the most recent lookup in GetMultiplierAnimation that
        /// found a child; GetFlyAnimation flies this one, and while it is null the fly step is
        /// empty.
        /// </summary>
        private SceneObject _lastMultiplierFlyObject;

        /// <summary>
        /// World position captured on the first FixFlyObjectPosition call and used as the start
        /// point of every fly; Vector2D.Zero means it has not been captured yet.
        /// </summary>
        private Vector2D _flyObjectInitialPosition;

        private Vector2D _slotScale;

        private readonly FooterComponent _footer;

        #endregion

        public Slot113RandomMultiplierComponent(
            Slot113Config config,
            Slot113DoorOpenerComponent doorOpenerComponent,
            FooterComponent footer)
            : base(config, doorOpenerComponent)
        {
            _footer = footer;
        }

        #region Overridden Methods

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // Scene scale is kept so it can be applied to the fly object when that object is moved
            // under the footer.
            _slotScale = context.Scene.GetTransformModel().Scale;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _randomMultiplierObject = scene.FindById<SceneObject>("random_multiplier");
            _multiplierFlyObject = scene.FindById<SceneObject>("multiplier_fly");
        }

        private AbstractIntervalAction GetRunAnimation()
        {
            return _randomMultiplierObject.GetAnimation("run");
        }

        private AbstractIntervalAction GetShootAnimation()
        {
            return _randomMultiplierObject.GetAnimation("shoot");
        }

        /// <summary>
        /// Builds one multiplier step for mult from a child and a state that share the id "x" plus
        /// the number, e.g. 3 gives "x3". Returns null when the child or the state machine is
        /// absent, or when no state has that id, and the caller then skips the step. The child is
        /// recorded as the last fly object before the state lookup, so it stays recorded even when
        /// that lookup fails.
        /// </summary>
        private AbstractIntervalAction GetMultiplierAnimation(long mult)
        {
            string stateId = "x" + mult;

            var sceneObject = _multiplierFlyObject.FindById<SceneObject>(stateId);
            if (sceneObject == null || _multiplierFlyObject.StateMachine == null)
            {
                return null;
            }

            _lastMultiplierFlyObject = sceneObject;
            var state = _multiplierFlyObject.StateMachine.FindStateById(stateId);
            if (state == null)
            {
                return null;
            }

            return new SequenceInterval(
                state.EnterAction,
                sceneObject.GetAnimation("shoot"));
        }

        private AbstractIntervalAction GetHeadBoomAnimation()
        {
            return _randomMultiplierObject.GetAnimation("headboom");
        }

        /// <summary>
        /// On its first call it records the fly object's world position and reparents it with draw
        /// order 100 and the slot scale; on later calls it only puts the object back at the
        /// recorded position, undoing where the previous fly left it.
        /// </summary>
        private void FixFlyObjectPosition()
        {
            // Move fly object from rectangle to footer background
            // to show fly object infront of footer background
            if (!_flyObjectInitialPosition.Equals(Vector2D.Zero))
            {
                _multiplierFlyObject.TransformModel.Position = _flyObjectInitialPosition;
            }
            else
            {
                // Read before detaching, while the world transform still reflects the original
                // parent.
                _flyObjectInitialPosition =
                    _multiplierFlyObject.TransformModel.WorldTransform.Position;
                _multiplierFlyObject.Parent.RemoveChild(_multiplierFlyObject);
#pragma warning disable 612
                this._footer.Footer.SlotFooter.SceneObject.AddChild(_multiplierFlyObject);
#pragma warning restore 612
                _multiplierFlyObject.DrawOrder = 100;
                _multiplierFlyObject.TransformModel.Scale = _slotScale;
                _multiplierFlyObject.TransformModel.Position = _flyObjectInitialPosition;
            }
        }

        /// <summary>
        /// Moves the fly object in a straight line from the recorded start to a point half the win
        /// text's bounding width to the right of the win text's world position. The move lasts as
        /// long as the last object's "fly" animation, which is read only for its duration. The
        /// recorded child gets a "fly" state machine event when the move begins and a "hide" event
        /// when it ends, while each interpolated point is written to the parent
        /// _multiplierFlyObject.
        /// </summary>
        private AbstractIntervalAction GetFlyAnimation()
        {
            if (_lastMultiplierFlyObject == null)
            {
                return new EmptyIntervalAction(0);
            }

#pragma warning disable 612
            // Captured locally so the Beginning and Done handlers use the object that is current
            // now, even if _lastMultiplierFlyObject changes before they fire.
            var multObjClosure = _lastMultiplierFlyObject;
            var animation = _lastMultiplierFlyObject.GetAnimation("fly");

            var win = _footer.Footer.SlotFooter.WinText;
            var winFontSize = win.BoundingRect.Width;
            var dx = new Vector2D(winFontSize * 0.5f, 0.0f);
            Vector2D target = win.TransformModel.WorldTransform.Position + dx;

            var intervalAction = new InterpolateIntervalAction<Vector2D>().
                WithParameters(
                    (float)animation.DurationInMilliseconds,
                    _flyObjectInitialPosition,
                    target,
                    (a, b, t) => new Vector2D(
                        MathHelper.LinearInterpolation(a.X, b.X, t),
                        MathHelper.LinearInterpolation(a.Y, b.Y, t)));
            intervalAction.Beginning += () => multObjClosure.PostStateMachineEvent("fly");
            intervalAction.Done += () => multObjClosure.PostStateMachineEvent("hide");
            intervalAction.ValueChange += (Vector2D p) =>
                _multiplierFlyObject.TransformModel.Position = p;
            return intervalAction;
#pragma warning restore 612
        }
        /// <summary>
        /// Counts the footer win from 0 up to win over WIN_COUNTING_TIME and rounds each
        /// interpolated value to a whole amount.
        /// </summary>
        protected AbstractIntervalAction GetSetWinValueAnimation(long win)
        {
            var action = new InterpolateIntervalAction<double>().
                WithParameters(WIN_COUNTING_TIME, 0.0, win, MathHelper.LinearInterpolation);
#pragma warning disable 612
            action.ValueChange +=
                (double x) => this._footer.Footer.SetWin((long) Math.Round(x), 0);
#pragma warning restore 612
            return action;
        }

        /// <summary>
        /// Counts the footer win from WinAmount divided by the multiplier up to WinAmount, e.g. 600
        /// with multiplier 3 counts from 200 to 600. The Win event with the full amount runs in
        /// parallel with the count.
        /// </summary>
        private AbstractIntervalAction GetBalanceUpdateAnimation(SpinResponse spinResponse)
        {
            var intervalAction = new InterpolateIntervalAction<double>().
                WithParameters(
                    WIN_COUNTING_TIME,
                    (double)(spinResponse.WinAmount / spinResponse.RandomEventMultiplier),
                    (double)spinResponse.WinAmount,
                    MathHelper.LinearInterpolation);
#pragma warning disable 612
            intervalAction.ValueChange +=
                (double x) => this._footer.Footer.SetWin((long)Math.Round(x), 0);
            var amountWinAction = new FuncIntervalAction(
                () => MachineEnvironment.EventAggregator.SendMessageAsync(
                     new Events.SlotEvents.Win(spinResponse.WinAmount, 0)), true);
#pragma warning restore 612
            return new ParallelInterval(
                intervalAction,
                amountWinAction);
        }

        /// <summary>
        /// Returns the base animation unchanged in free spins or when no random multiplier was
        /// received. Otherwise the base animation plays last, after the intro (controls off, sound
        /// muted, looping background sound, fade, door), the run, the multiplier shots, the head
        /// boom and the matching outro.
        /// </summary>
        protected override AbstractIntervalAction CreateAnimationActions(SpinResponse spinResponse, AbstractIntervalAction baseAnimation)
        {
            if (_slotStateListener.IsFreeSpins ||
                !Slot113Helper.IsRandomMultiplierReceived(spinResponse))
            {
                //No randomMultiplier on the screen
                return baseAnimation;
            }

            // Called before the shots are built, so the fly object is already reparented and back
            // at its start point.
            FixFlyObjectPosition();

            var multiplier = spinResponse.RandomEventMultiplier;

            var result = new List<AbstractIntervalAction>();

            result.Add(_disableControllsAction);
            result.Add(this.GetMuteSoundAnimation());
            result.Add(Sounds.PlayLooping(_bgSound.ToSoundWrapper()));
            result.Add(GetShowFadeAnimation());
            result.Add(GetDoorOpenAnimation());
            result.Add(GetRunAnimation());
            // One shot per step from 2 to the multiplier, e.g. multiplier 4 gives x2, x3 and x4.
            // Steps whose child or state is missing are skipped, and the last step whose child
            // exists decides which object flies later.
            for (int i = 2; i <= multiplier; i++)
            {
                var anim = GetMultiplierAnimation(i);
                if (anim != null)
                {
                    result.Add(new ParallelInterval(GetShootAnimation(), anim));
                }
            }
            result.Add(GetHeadBoomAnimation());
            result.Add(GetDoorCloseAnimation());
            result.Add(new StopSoundAction(_bgSound.ToSoundWrapper()));
            result.Add(GetHideFadeAnimation());
            result.Add(baseAnimation);

            return new SequenceInterval(result);
        }

        /// <summary>
        /// Runs after the spin stops, using the stop state's current response and the same guard as
        /// CreateAnimationActions; when the guard returns early, the awaiter is left untouched.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            var response = this.GameStateMachine.Stop.CurrentResponse;

            if (_slotStateListener.IsFreeSpins ||
                !Slot113Helper.IsRandomMultiplierReceived(response))
            {
                //No multipliers offer in FreeSpins
                return;
            }

            long multiplier = response.RandomEventMultiplier;

            var animationList = new List<AbstractIntervalAction>();

            // First shows the unmultiplied win, e.g. WinAmount 600 with multiplier 3 counts up to
            // 200.
            animationList.Add(GetSetWinValueAnimation(response.WinAmount / multiplier));

            // Waiting to fly animation
            animationList.Add(
                new EmptyIntervalAction(
                    (int)Math.Round(_config.RandomMultiplierWinShowTime)));

            animationList.Add(GetFlyAnimation());
            animationList.Add(GetBalanceUpdateAnimation(response));
            animationList.Add(GetPlaySoundAnimation());
            // Controls disabled in CreateAnimationActions are enabled again only here, at the end
            // of this sequence.
            animationList.Add(_enableControllsAction);

            var action = new SequenceInterval(animationList);

            // Holds the awaiter until the sequence ends; the fire-once subscription below releases
            // it on the first Done.
            awaiter.AddRef();

            // Stops the action that is currently running before the new sequence starts.
            GetActionActivator().Stop();
            GetActionActivator(action).Start();

            EventUtils.SubscribeFireOnceEvent(
                delegate(Action a) { action.Done += a; },
                delegate(Action a) { action.Done -= a; },
                delegate { awaiter.Release(); });
        }

        #endregion
    }
}
