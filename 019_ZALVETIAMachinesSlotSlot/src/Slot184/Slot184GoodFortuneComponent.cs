/*
 * Wraps the stop animations of five spin-stop transitions so each stop can first reveal a random
 * prize multiplier and then play a good-fortune animation before the transition's own animation
 * runs. The good-fortune part triggers when the visible reels hold any configured gong icon and a
 * 0 to 99 draw falls below the configured probability. The check loads the animation scene object
 * into the shared _goodFortuneAnimation field, and the sequence built right after it uses that
 * object and ends by destroying it. Upgrade-symbol events are handled separately: a second scene
 * object is loaded, driven to the event's stage state, awaited and destroyed.
 */
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Compatibility;

    using Slots.Common;
    using Slots.Common.Machines;
    using Slots.Common.Utils;

    using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Events;
    using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;
    using ZALVETIA.Machines.Slot.Slot.Slot147;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ZALVETIA.Machines.Slot.Slot.Slot184.Events;

    using Random = System.Random;

    internal class Slot184GoodFortuneComponent : ListenerSlotComponent,
        IListener<Slot184UpgradeSymbolsEvent>
    {
        /// <summary>
        /// Scene id of the holder that receives the fader and both loaded animation objects as
        /// children.
        /// </summary>
        private const string FeatureAnimHolderId = "father_anim_holder";
        /// <summary>
        /// Loaded fresh each time the good-fortune animation triggers.
        /// </summary>
        private const string AnimSceneObjectPath = "slot/father_anim_cont.object";
        private const string AnimUpgradeSymbolsSceneObjectPath = "slot/upgrade_symbol_cont.object";

        private const string Root = "root";

        /// <summary>
        /// Waits in the multiplier sequence: ShortDelay comes before the multiplier state is posted
        /// and LongDelay after it.
        /// </summary>
        private const int ShortDelay = 1000;
        private const int LongDelay = 4000;

        private readonly Slot184CustomGameConfig _customGameConfig;
        private AbstractIntervalAction _featureStartAction, _featureEndAction;
        private FaderSceneObject _fader;
        private SceneObject _goodFortuneAnimation;
        private SceneObject _upgradeSymbolsAnimation;

        /// <summary>
        /// One generator per component, reused for every draw.
        /// </summary>
        private readonly Random _random = new Random();

        private SceneObject _featureAnimHolder, _multipliers;

        private ActionLauncher _actionLauncher;

        private IResourceFactory _resourceFactory;

        public Slot184GoodFortuneComponent(Slot184CustomGameConfig customGameConfig)
        {
            _customGameConfig = customGameConfig;
        }

        public override void Initialize()
        {
            // Built once and reused as the first and sixth steps of every good-fortune sequence.
            _featureStartAction = new FuncIntervalAction(OnFeatureStart, true);
            _featureEndAction = new FuncIntervalAction(OnFeatureEnd, true);

            // Scene object whose state machine receives the "winx" plus multiplier event.
            _multipliers = MachineEnvironment.SlotScene.FindById<SceneObject>("multiplayers");
            _featureAnimHolder = MachineEnvironment.SlotScene.FindById<SceneObject>(FeatureAnimHolderId);
            // Created once and parented under the holder; its show and hide animations bracket the
            // good-fortune animation.
            _fader = new FaderSceneObject(MachineEnvironment.Game).WithMaxFade(200);
            _featureAnimHolder.AddChild(_fader);

            _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse);

            // The same wrapping is applied to all five stop transitions.
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);
        }

        private void OnFeatureStart()
        {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>(null);
            MachineEnvironment.EventAggregator.SendMessageAsync<Slot147Events.GoodFortuneStart>(null);
        }

        private void OnFeatureEnd()
        {
            MachineEnvironment.EventAggregator.SendMessage<ReelsEvents.Decelerate>(null);
            MachineEnvironment.EventAggregator.SendMessageAsync<Slot147Events.GoodFortuneEnd>(null);
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // Read once here; every lazily built sequence ends with this action, or returns it
            // unchanged when the feature does not trigger.
            AbstractIntervalAction baseAnimation = transition.Action;

            // C# evaluates the arguments left to right, so the multiplier part is built before the
            // good-fortune check draws its number and loads its object. The multiplier part reads
            // CurrentResponse, while the good-fortune part reads the Stop state's responses.
            transition.SetLazyAnimation(() => new SequenceInterval(
                        CreateRandomMultiplierAnimationAction(CurrentResponse, baseAnimation),
                        CreateGoodFortuneAnimationActions(GameStateMachine.Stop.CurrentResponse,
                        GameStateMachine.Stop.PreviousResponse, baseAnimation)));
        }

        private AbstractIntervalAction CreateRandomMultiplierAnimationAction(SpinResponse current, AbstractIntervalAction baseAnimation)
        {
            // A multiplier of 0 means no random event; a zero-length empty action keeps the outer
            // sequence unchanged.
            if (current.RandomEventMultiplier == 0)
            {
                return new EmptyIntervalAction(0);
            }

            // Sends a popup-opened event, waits ShortDelay, posts the state event, then waits
            // LongDelay; a multiplier of 3 posts "winx3".
            return new SequenceInterval(
                new FuncIntervalAction(
                    () => MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.PopupIsOpened()), true),
                new EmptyIntervalAction(ShortDelay),
                new FuncIntervalAction(delegate { _multipliers.PostStateMachineEvent("winx" + current.RandomEventMultiplier); }, true),
                new EmptyIntervalAction(LongDelay));
        }

        private AbstractIntervalAction CreateGoodFortuneAnimationActions(SpinResponse current, SpinResponse previous, AbstractIntervalAction baseAnimation)
        {
            // When no gong is visible or the draw fails, nothing is loaded and only the original
            // animation plays.
            if (!IsStartGoodFortuneAnimation(current, previous))
            {
                return baseAnimation;
            }

            // Start event, fade in, show and default states, fade out, end event; then the loaded
            // object is removed and disposed before the original stop animation runs.
            return new SequenceInterval(
                _featureStartAction,
                _fader.GetShowFadeAnimation(),
                _goodFortuneAnimation.GetAnimation("show"),
                _goodFortuneAnimation.GetAnimation("default"),
                _fader.GetHideFadeAnimation(),
                _featureEndAction,
                new FuncIntervalAction(DestroyAnimObject, true),
                baseAnimation);
        }

        protected bool IsStartGoodFortuneAnimation(SpinResponse current, SpinResponse previous)
        {
            // The draw is taken before scanning, so a number is consumed on every call, even when
            // no gong is visible.
            int animationStartsProbability = _random.Next(0, 100);

            var reels = current.ViewReels;

            // Scans every position of the visible reels and returns at the first gong icon found.
            for (int i = 0; i < reels.Count; i++)
            {
                for (int j = 0; j < reels[i].Count; j++)
                {
                    if (_customGameConfig.GongIcons.Contains(reels[i][j]))
                    {
                        return LoadAnimObject(animationStartsProbability);
                    }
                }
            }

            return false;
        }

        private bool LoadAnimObject(int probability)
        {
            // Draws 0 to 99; with a probability of 30 a draw of 0 to 29 plays, which is 30 of the
            // 100 values.
            if (probability >= _customGameConfig.FatherAnimationProbability)
            {
                // A probability of 0 never plays, and any value of 100 or more always plays, since
                // the draw never exceeds 99.
                return false;
            }

            _resourceFactory = MachineEnvironment.ResourceFactory;
            // A new object is loaded per trigger and released by DestroyAnimObject at the end of
            // the sequence.
            _goodFortuneAnimation = _resourceFactory.Load<SceneObject>(AnimSceneObjectPath);

            _goodFortuneAnimation.Initialize();
            // Attaching to the holder is queued onto the game thread, while Initialize and
            // DrawOrder run on the calling thread, so the child may be attached after DrawOrder is
            // set.
            MachineEnvironment.Dispatcher.ToGameThreadAsync(delegate
            {
                _featureAnimHolder.AddChild(_goodFortuneAnimation);
            });
            _goodFortuneAnimation.DrawOrder = 1;

            return true;
        }

        /// <summary>
        /// The null check lets this run when nothing is loaded; clearing the field makes the next
        /// trigger load a fresh object.
        /// </summary>
        private void DestroyAnimObject()
        {
            if (_goodFortuneAnimation != null)
            {
                _featureAnimHolder.RemoveChild(_goodFortuneAnimation);
            }
            _goodFortuneAnimation?.Dispose();

            _goodFortuneAnimation = null;
        }

        /// <summary>
        /// As async void, this returns control to the event sender at the await, and an exception
        /// thrown here is not passed back to it. The message is released only after the posted
        /// state's task completes, and the object is destroyed after that.
        /// </summary>
        public async void Handle(Slot184UpgradeSymbolsEvent message)
        {
            LoadUpgradeSymbolsObject();

            // For example, CurrentStage 2 posts "state_2" to the loaded object.
            await Task.WhenAll(_upgradeSymbolsAnimation.PostStateMachineEventAsync("state_" + message.CurrentStage));

            message.Release();
            DestroyUpgradeSymbolsObject();
        }

        private void LoadUpgradeSymbolsObject()
        {
            // Follows the same load-then-queue-attach pattern as LoadAnimObject, but uses its own
            // field, so both objects can exist at once.
            _resourceFactory = MachineEnvironment.ResourceFactory;
            _upgradeSymbolsAnimation = _resourceFactory.Load<SceneObject>(AnimUpgradeSymbolsSceneObjectPath);

            _upgradeSymbolsAnimation.Initialize();
            MachineEnvironment.Dispatcher.ToGameThreadAsync(delegate
            {
                _featureAnimHolder.AddChild(_upgradeSymbolsAnimation);
            });
            _upgradeSymbolsAnimation.DrawOrder = 1;
        }

        private void DestroyUpgradeSymbolsObject()
        {
            if (_upgradeSymbolsAnimation != null)
            {
                _featureAnimHolder.RemoveChild(_upgradeSymbolsAnimation);
            }
            _upgradeSymbolsAnimation?.Dispose();

            _upgradeSymbolsAnimation = null;

            _actionLauncher.Dispose();
        }
    }
}
