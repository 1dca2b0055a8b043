/*
 * Drives a mini-game page scene in which the gryphonSpineRoot character attacks the
 * gatekeeperActive monster node, a wheel node is hosted, and the spin and stop buttons are
 * forwarded as events. InitializeComponents resolves every scene node by id into the fields.
 * OnInitialize relies on those fields to capture state-machine enter actions and to fill the
 * per-monster setup lists and avatar status callbacks, so it has to run after them. ShotsAction
 * chains the captured actions into a charge, hit, health-bar and finish sequence for each attack.
 * PrepareToStart, ChargeSpinButton and the walkthrough steps await scene events before they
 * re-enable the spin button. MonsterGameInfo supplies spin counts, rarity and the active monster's
 * health and reward to the preparation methods, and _walkthroughStepNumber carries walkthrough
 * progress from one click to the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Ext.Actions;
using Evtero.Ext.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    /// <summary>
    /// Ties the control to the scene asset at this path with the default aspect; every node id
    /// looked up in InitializeComponents refers to a node of that scene.
    /// </summary>
    [SceneResource("FourKingdoms/MiniGame/sceneGame.object", SceneAspect.Default)]
    public class AlbumMiniGamePageUiControl : MiniGamePageUiControlBase
    {
        /// <summary>
        /// Raised from the _spinButton.Clicked handler registered in OnInitialize; the
        /// null-conditional call means a click with no subscriber does nothing.
        /// </summary>
        public override event System.Action OnSpinButtonClicked;
        /// <summary>
        /// Raised from the _stopButton.Clicked handler registered in OnInitialize, in the same way
        /// as the spin event.
        /// </summary>
        public override event System.Action OnStopButtonClicked;
        public override event System.Action OnScreenTouched;
        /// <summary>
        /// Raised only by InitializeSpinCount, and only when the count it is given is above zero.
        /// </summary>
        public override event System.Action GameReadyForSpin; 
        /// <summary>
        /// Raised once per shot inside HitAction, at the same moment as the gryphon hit animation
        /// starts, with that animation's duration in whole milliseconds.
        /// </summary>
        public override event System.Action<int> OnHitAction;

        /// <summary>
        /// Maps each monster type to the actions that dress the scene for it;
        /// InitializeMonstersState runs the active type's list in order. Dictionary.Add throws on a
        /// duplicate key, so OnInitialize can fill this only once per instance.
        /// </summary>
        private readonly IDictionary<MonsterNameType, IList<System.Action>> _prepereStates =
           new Dictionary<MonsterNameType, IList<System.Action>>();

        /// <summary>
        /// Walkthrough step counter starting at 1; ShowNextStep handles steps 1 to 3 and increments
        /// it afterwards, so values above 3 fall through the switch and only keep counting.
        /// </summary>
        private int _walkthroughStepNumber = 1;

        /// <summary>
        /// These fields hold the EnterAction of named states in the scene's state machines,
        /// captured in OnInitialize. The same instances are placed into every sequence ShotsAction
        /// builds, so each shot replays the same action objects.
        /// </summary>
        private AbstractIntervalAction _gryphonCharge;
        private AbstractIntervalAction _gryphonHit;
        private AbstractIntervalAction _gryphonHitOuter;
        private AbstractIntervalAction _hitControlCharge;
        private AbstractIntervalAction _hitControlHit;
        private AbstractIntervalAction _hitControlHit0;
        /// <summary>
        /// Monster animations taken from the gatekeeperActive state machine: a hit for each shot,
        /// then either hit_outer when the monster survives or death when it is defeated.
        /// </summary>
        private AbstractIntervalAction _monsterHit;
        private AbstractIntervalAction _monsterHitOuter;
        private AbstractIntervalAction _monsterDeath;
        /// <summary>
        /// The coin collect animation; its duration also sets the length of the reward count-down
        /// in AfterHitAction, which gets half of it.
        /// </summary>
        private AbstractIntervalAction _coinsCollectAction;

        #region scene_names
        /// <summary>
        /// Resolved by id in InitializeComponents. The three layout containers come from the scene
        /// object and every other node is searched under a parent field, so these names describe a
        /// tree rather than a flat list.
        /// </summary>
        protected BoundsLayoutElementNode _scaleContainer;
        protected BoundsLayoutElementNode _avatarsScaleContainer;
        protected BoundsLayoutElementNode _scaleContainerForeground;
        protected ControlNode _mode;
        protected ControlNode _gatekeeperActive;
        protected ControlNode _memorialModeContentB;
        protected ControlNode _gryphonMode;
        protected ControlNode _memorialModeContentF;
        protected ControlNode _wheelContainer;
        protected ControlNode _gryphonWeapon;
        protected ControlNode _soundBg;
        protected ControlNode _avatars;
        protected ControlNode _gryphonUI;
        protected ControlNode _skin;
        protected ControlNode _gatekeeperActiveUI;
        protected ControlNode _blowVideo;
        protected ControlNode _gatekeeperSounds;
        protected ControlNode _gryphonSpineRoot;
        protected ContainerNode _wheelHolder;
        protected ControlNode _wheelSpinningFx;
        protected ControlNode _wheelButton;
        protected ControlNode _promoRibbon;
        protected ControlNode _chargeType;
        protected ControlNode _shotType;
        protected ControlNode _shotSound;
        protected ControlNode _waterAvatar;
        protected ControlNode _fireAvatar;
        protected ControlNode _airAvatar;
        protected ControlNode _earthAvatar;
        protected ControlNode _walkthrough;
        protected ControlNode _starsStatesContainer;
        protected ControlNode _earthSpine;
        protected ControlNode _airSpine;
        protected ControlNode _fireSpine;
        protected ControlNode _waterSpine;
        protected ProgressBarNode _gatekeeperProgressBar;
        protected ControlNode _coinCollectAnim;
        protected ControlNode _blowType;
        protected ButtonNode _spinButton;
        protected ButtonNode _stopButton;
        protected BitmapTextNode _promoMultiplierTxt;
        protected ButtonNode _nextBtn;
        protected ControlNode _star1;
        protected ControlNode _star2;
        protected ControlNode _star3;
        protected ControlNode _star4;
        protected ControlNode _star5;
        /// <summary>
        /// Several text nodes share the ids nameTxt and rewardTxt; each field is kept apart only by
        /// the parent node it was searched under.
        /// </summary>
        protected BitmapTextNode _gatekeeperActiveUInameTxt;
        protected BitmapTextNode _walkthroughnameTxt;
        protected BitmapTextNode _gatekeeperActiveUIrewardTxt;
        protected BitmapTextNode _waterAvatarrewardTxt;
        protected BitmapTextNode _fireAvatarrewardTxt;
        protected BitmapTextNode _airAvatarrewardTxt;
        protected BitmapTextNode _earthAvatarrewardTxt;
        protected ControlNode _spinBtnState;
        protected ControlNode _spinBtnFx;
        protected BitmapTextNode _spinTxt;
        #endregion

        /// <summary>
        /// Only passes the root node to the base; node lookup and wiring happen later in
        /// InitializeComponents and OnInitialize.
        /// </summary>
        public AlbumMiniGamePageUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The spin button starts in its dis state until EnableSpinButton or
            // InitializeSpinCount sends up.
            SpinButton_Dis();

            // Case 3 of ShowNextStep removes this subscription, so after the third step the Next
            // button no longer advances the walkthrough.
            _nextBtn.Clicked += ShowNextStep;

            // Each state id must match a state in the scene's state machines for the captured
            // action to be the intended animation; three nodes supply charge, hit and outer-hit
            // actions, and the coin node supplies collect.
            _gryphonCharge = _gryphonSpineRoot.StateMachine.FindStateById("charge").EnterAction;
            _gryphonHit = _gryphonSpineRoot.StateMachine.FindStateById("hit").EnterAction;
            _gryphonHitOuter = _gryphonSpineRoot.StateMachine.FindStateById("hit_outer").EnterAction;
            _hitControlCharge = _gryphonWeapon.StateMachine.FindStateById("charge").EnterAction;
            _hitControlHit = _gryphonWeapon.StateMachine.FindStateById("hit").EnterAction;
            _hitControlHit0 = _gryphonWeapon.StateMachine.FindStateById("hit0").EnterAction;
            _monsterHit = _gatekeeperActive.StateMachine.FindStateById("hit").EnterAction;
            _monsterHitOuter = _gatekeeperActive.StateMachine.FindStateById("hit_outer").EnterAction;
            _monsterDeath = _gatekeeperActive.StateMachine.FindStateById("death").EnterAction;
            _coinsCollectAction = _coinCollectAnim.StateMachine.FindStateById("collect").EnterAction;

            // Each monster type's list sends one element event to the skin, blow, shot and charge
            // nodes: Character1 maps to earth, Character2 to air, Character3 to fire and
            // Character4 to water.
            _prepereStates.Add(MonsterNameType.Character1, new List<System.Action>
            {
                Skin_Earth,
                BlowType_Earth,
                ShotType_Earth,
                ChargeType_Earth
            });             
               
            _prepereStates.Add(MonsterNameType.Character2, new List<System.Action>
            {
                Skin_Air,
                BlowType_Air,
                ShotType_Air,
                ChargeType_Air
            });

            _prepereStates.Add(MonsterNameType.Character3, new List<System.Action>
            {
                Skin_Fire,
                BlowType_Fire,
                ShotType_Fire,
                ChargeType_Fire
            });

            _prepereStates.Add(MonsterNameType.Character4, new List<System.Action>
            {
                Skin_Water,
                BlowType_Water,
                ShotType_Water,
                ChargeType_Water
            });

            // _monstersNodes is inherited; each entry pairs an avatar's reward text with a
            // function per status that posts the matching event and returns its Task, so callers
            // can await it. Lock maps to the closed event.
            _monstersNodes.Add(MonsterNameType.Character1, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>()
                {
                    {MonsterStatus.Lock , () => _earthAvatar.PostStateMachineEventAsync("closed")},
                    {MonsterStatus.Completed , () => _earthAvatar.PostStateMachineEventAsync("completed")},
                    {MonsterStatus.Active , () => _earthAvatar.PostStateMachineEventAsync("active")}
                },
                RewardTextNode = _earthAvatarrewardTxt
            });
            _monstersNodes.Add(MonsterNameType.Character2, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>()
                {
                    {MonsterStatus.Lock , () => _airAvatar.PostStateMachineEventAsync("closed")},
                    {MonsterStatus.Completed , () => _airAvatar.PostStateMachineEventAsync("completed")},
                    {MonsterStatus.Active , () => _airAvatar.PostStateMachineEventAsync("active")}
                },
                RewardTextNode = _airAvatarrewardTxt
            });
            _monstersNodes.Add(MonsterNameType.Character3, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>()
                {
                    {MonsterStatus.Lock , () => _fireAvatar.PostStateMachineEventAsync("closed")},
                    {MonsterStatus.Completed , () => _fireAvatar.PostStateMachineEventAsync("completed")},
                    {MonsterStatus.Active , () => _fireAvatar.PostStateMachineEventAsync("active")}
                },
                RewardTextNode = _fireAvatarrewardTxt
            });
            _monstersNodes.Add(MonsterNameType.Character4, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>()
                {
                    {MonsterStatus.Lock , () => _waterAvatar.PostStateMachineEventAsync("closed")},
                    {MonsterStatus.Completed , () => _waterAvatar.PostStateMachineEventAsync("completed")},
                    {MonsterStatus.Active , () => _waterAvatar.PostStateMachineEventAsync("active")}
                },
                RewardTextNode = _waterAvatarrewardTxt
            });

            // The handlers forward button clicks to this class's own events, so subscribers never
            // touch the scene buttons directly.
            _spinButton.Clicked += () => { OnSpinButtonClicked?.Invoke(); };
            _stopButton.Clicked += () => { OnStopButtonClicked?.Invoke(); };

            // The main character starts in idle_repeat; MainCharacterDefaultState and
            // MainCharacterIdleState switch it later.
            GryphonSpineRoot_IdleRepeat();
        }

        /// <summary>
        /// Writes the count plus a suffix: "$" when the count is above 1, "#" for 1, 0 or below.
        /// For example, 3 gives "3$" and 1 gives "1#". Unlike InitializeSpinCount, it leaves the
        /// button state and events alone.
        /// </summary>
        public override void UpdateSpinCount(int spinCount)
        {
            _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
        }

        /// <summary>
        /// Maps true to the button's up event and false to dis; only the state machine changes, not
        /// the Disabled flag used during preparation.
        /// </summary>
        public override void EnableSpinButton(bool value)
        {
            if (value)
            {
                SpinButton_Up();
            }
            else
            {
                SpinButton_Dis();
            }
        }

        /// <summary>
        /// Sets Visible and Hidden together and always opposite, so both flags agree whichever one
        /// the scene reads.
        /// </summary>
        public override void EnableStopButton(bool value)
        {
            _stopButton.Visible = value;
            _stopButton.Hidden = !value;
        }

        /// <summary>
        /// Switches the background sound node between its on and off states.
        /// </summary>
        public override void EnableBgSound(bool value)
        {
            if (value)
            {
                SoundBg_On();
            }
            else
            {
                SoundBg_Off();
            }
        }

        /// <summary>
        /// Only forwards to the spin event of the wheelSpinningFx node; the wheel node itself is
        /// untouched.
        /// </summary>
        public override void WheelStartSpinningFx()
        {
            WheelSpinningFx_Spin();
        }

        public override void WheelStopSpinningFx()
        {
            WheelSpinningFx_StopSpin();
        }

        /// <summary>
        /// Shows the walkthrough's default page but does not reset _walkthroughStepNumber, so a
        /// second call continues from the current step.
        /// </summary>
        public override void StartWalkthrough()
        {
            Walkthrough_Default();
        }

        /// <summary>
        /// Only the mode node receives memorial_mode here; the other nodes' MemorialMode methods
        /// are not called from this override.
        /// </summary>
        public override void SetMemorialMode()
        {
            Mode_MemorialMode();   
        }

        /// <summary>
        /// Adds the wheel as a child of the holder; each call adds another child, and RemoveWheel
        /// clears all of them at once.
        /// </summary>
        public override void SetWheel(AbstractNode wheelNode)
        {
            _wheelHolder.AddChild(wheelNode);
        }

        public override void RemoveWheel()
        {
            _wheelHolder.RemoveAllChildren();
        }

        /// <summary>
        /// Shares the same step counter as the Next button, so calls from either source advance one
        /// walkthrough together.
        /// </summary>
        public override void ShowWalkthroughNextStep()
        {
            ShowNextStep();
        }

        /// <summary>
        /// Async void so it can serve directly as the Clicked handler; the awaits inside let each
        /// step wait for its scene animation before the counter moves on.
        /// </summary>
        private async void ShowNextStep()
        {
            switch (_walkthroughStepNumber)
            {
                case 1:
                    Walkthrough_Page1();
                    break;
                // Next is disabled while the stars animate because the counter is still 2 during
                // the await, and a click would otherwise run this case again.
                case 2:
                    Walkthrough_Page2();
                    _nextBtn.Disabled = true;
                    await InitializeStars();
                    _nextBtn.Disabled = false;
                    break;
                // The Next handler is removed before any await, so later clicks do nothing; the
                // spin button stays disabled while stars fly in and the monster appears, and page3
                // shows only after both finish.
                case 3:
                    _nextBtn.Clicked -= ShowNextStep;
                    _spinButton.Disabled = true;
                    await ChargeSpinButton();
                    await ActiveMonsterState();
                    _spinButton.Disabled = false;
                    Walkthrough_Page3();
                    break;
            }

            // The counter increments only after a case's awaited work ends; a call made during
            // that wait still sees the old step number.
            _walkthroughStepNumber++;
        }

        /// <summary>
        /// Plays three phases in order: gryphon and weapon charge together; then the per-shot hits
        /// and the health bar steps start together; then the finish from AfterHitAction. For
        /// example, 3 shots with damage 10 build three hit sequences and three bar steps.
        /// </summary>
        protected override SequenceInterval ShotsAction(int shotsCount, int damage, bool isDefeated)
        {
            return new SequenceInterval(new ParallelInterval(
                    _gryphonCharge, _hitControlCharge),
                new ParallelInterval(
                    HitAction(shotsCount),
                    DecreaseHealthAction(shotsCount, damage)),
                new ParallelInterval(
                    AfterHitAction(isDefeated)));           
        }

        /// <summary>
        /// Chooses the finish of an attack. A surviving monster and the gryphon both play hit_outer
        /// together. A defeated monster plays death, then the reward count-down is started, then
        /// coin collect runs beside the gryphon's hit_outer.
        /// </summary>
        private List<AbstractIntervalAction> AfterHitAction(bool isDefeated)
        {
            var animator = new Animator(FramePulse);
            if (!isDefeated)
                return new List<AbstractIntervalAction> {_monsterHitOuter, _gryphonHitOuter};
            return new List<AbstractIntervalAction>
            {
                new SequenceInterval(
                _monsterDeath,
                new FuncIntervalAction(() =>
                {
                    // Counts the reward text from CoinReward down to 0 over half the collect
                    // duration. For example, with a reward of 1000 and a 2000 ms collect, it
                    // counts 1000 to 0 across 1000 ms. Each value is formatted by
                    // ToShortenedString with these fixed arguments.
                    animator.LinearInterpolation(
                        _coinsCollectAction.DurationInMilliseconds*0.5f,
                        (float)MonsterGameInfo.ActiveMonsterData.MonsterData.CoinReward,
                        0, f => { _gatekeeperActiveUIrewardTxt.TextRenderer.Text = ((double)f).ToShortenedString(4, 1, "#,0", default(Slots.Common.Utils.TypeExtensions.RoundingMode)); });
                }, true),
                new ParallelInterval(_coinsCollectAction,
                _gryphonHitOuter))
            };
        }

        /// <summary>
        /// Builds one step per shot. In each step the gryphon hit, the OnHitAction callback, the
        /// weapon hit and the monster hit run together, then the weapon's hit0 follows. Zero shots
        /// give an empty sequence, and a negative count makes the array allocation throw
        /// OverflowException.
        /// </summary>
        private SequenceInterval HitAction(int shotsCount)
        {
            var actions = new AbstractIntervalAction[shotsCount];
            for (var i = 0; i < shotsCount; i++)
            {
                actions[i] = new SequenceInterval(new ParallelInterval(_gryphonHit,
                        new FuncIntervalAction(() => { OnHitAction?.Invoke((int)_gryphonHit.DurationInMilliseconds); }, true),
                        _hitControlHit, _monsterHit),
                    _hitControlHit0);
            }
            return new SequenceInterval(actions);
        }

        /// <summary>
        /// Builds one bar animation per shot, each lasting the weapon hit's duration. The bar's
        /// value is read when the sequence is built, not when it plays. The bar holds damage dealt,
        /// so the value grows.
        /// </summary>
        private SequenceInterval DecreaseHealthAction(int shotsCount, int damage)
        {
            var actions = new AbstractIntervalAction[shotsCount];
            for (var i = 0; i < shotsCount; i++)
            {
                // Step i animates from start + damage*i to start + damage*(i+1). For example,
                // start 20, damage 10 and 3 shots give 20→30, 30→40 and 40→50.
                actions[i] = new ParallelInterval(new AnimateProgressBarValueActionV3(_gatekeeperProgressBar,
                    _gatekeeperProgressBar.Numeric.Value + damage * i,
                    _gatekeeperProgressBar.Numeric.Value + damage * i + damage, (int)_hitControlHit.DurationInMilliseconds));
            }
            

            return new SequenceInterval(actions);
        }        

        /// <summary>
        /// Spin clicks are blocked by Disabled until the whole preparation finishes. Stars show
        /// first, then the monster appears. With new spins the count is charged by the flying
        /// stars; with none it is written directly.
        /// </summary>
        public override async Task PrepareToStart()
        {
            _spinButton.Disabled = true;
            await InitializeStars();
            await ActiveMonsterState();
            if (MonsterGameInfo.ObtainedSpins != 0)
            {
                // For example, SpinCount 5 with ObtainedSpins 2 first shows 3 on the button, then
                // 5 after the stars fly in.
                await ChargeSpinButton();

            }
            else
            {
                InitializeSpinCount(MonsterGameInfo.SpinCount);
            }
            _spinButton.Disabled = false;
        }

        /// <summary>
        /// Used when the game cannot spin: only the full-health monster appearance runs, with no
        /// stars and no spin count.
        /// </summary>
        public override Task PrepareDisabledState()
        {
            return ActiveMonsterState();
        }

        /// <summary>
        /// Shows the count before the new spins, awaits the stars flying into the button, then
        /// shows the full count and plays the activation effect. When every spin is new the
        /// difference is 0, so the early count is skipped. Each InitializeSpinCount call with a
        /// positive count raises GameReadyForSpin, so subscribers can be notified twice here.
        /// </summary>
        private async Task ChargeSpinButton()
        {
            if (MonsterGameInfo.SpinCount - MonsterGameInfo.ObtainedSpins != 0)
            {
                InitializeSpinCount(MonsterGameInfo.SpinCount - MonsterGameInfo.ObtainedSpins);
            }
            await _starsStatesContainer.PostStateMachineEventAsync("flying_to_spin");
                InitializeSpinCount(MonsterGameInfo.SpinCount);
                SpinBtnFx_Activation();
        }

        /// <summary>
        /// Hides the gryphon and its UI when there are no spins. It then dresses the scene for the
        /// active monster and writes its name and reward. The _prepereStates indexer throws
        /// KeyNotFoundException for any type other than Character1 to Character4.
        /// </summary>
        protected override void InitializeMonstersState()
        {
            // Runs the inherited MonstertsStates before the active-monster setup below.
            MonstertsStates();
            if (MonsterGameInfo.SpinCount == 0)
            {
                _gryphonSpineRoot.Hidden = true;
                _gryphonUI.Hidden = true;
            }
            foreach (var state in _prepereStates[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType])
            {
                state.Invoke();
            }
            _gatekeeperActiveUInameTxt.TextRenderer.Text = MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType.String();
            _gatekeeperActiveUIrewardTxt.TextRenderer.Text = MonsterGameInfo.ActiveMonsterData.MonsterData.CoinReward.ToShortenedString();
            // A monster already below full health skips its appearance animation: it is put
            // straight into idle with static UI, and the bar resumes from TotalDamage rather than
            // the 0 that ActiveMonsterState uses.
            if (MonsterGameInfo.ActiveMonsterData.Health != MonsterGameInfo.ActiveMonsterData.TotalHealth)
            {
                GatekeeperActive_Idle();
                GatekeeperActiveUI_Static();
                _gatekeeperProgressBar.Numeric.SetValues(
                    0,
                    MonsterGameInfo.ActiveMonsterData.TotalDamage,
                    MonsterGameInfo.ActiveMonsterData.TotalHealth);
            }                        
        }

        /// <summary>
        /// The ribbon is switched on only for a multiplier above 1; nothing turns it off here, so
        /// otherwise it keeps whatever state it already has.
        /// </summary>
        protected override void InitializePromotionMode()
        {
            if (MonsterGameInfo.PromotionMultiplier > 1)
            {
                _promoMultiplierTxt.TextRenderer.Text = MonsterGameInfo.PromotionMultiplier.ToString();
                PromoRibbon_On();
            }              
        }

        protected override void MainCharacterDefaultState()
        {
            GryphonSpineRoot_Default();
        }

        protected override void MainCharacterIdleState()
        {
            GryphonSpineRoot_IdleRepeat();
        }

        /// <summary>
        /// A positive count puts the button into its spin state and up, writes the text and signals
        /// readiness. Zero or less writes the text, for example "0#", and disables the button
        /// without sending no_spin to the state node.
        /// </summary>
        private void InitializeSpinCount(int spinCount)
        {
            if (spinCount > 0)
            {
                SpinBtnState_Spin();
                SpinButton_Up();
                _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
                GameReadyForSpin?.Invoke();
            }
            else
            {
                _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
                SpinButton_Dis();
            }
        }

        /// <summary>
        /// Does nothing when no spins were obtained. Otherwise the star-count event is sent without
        /// waiting, and only the show animation is awaited.
        /// </summary>
        private async Task InitializeStars()
        {
            if (MonsterGameInfo.ObtainedSpins != 0)
            {
                // The event name comes from Rarity's string form: a Rarity whose string is 3 gives
                // 3_stars, one of the five star events listed in States.
                _starsStatesContainer.PostStateMachineEvent($"{MonsterGameInfo.Rarity}_stars");
                await _starsStatesContainer.PostStateMachineEventAsync("show");
            }
        }

        /// <summary>
        /// Only a monster at full health gets an empty bar and an awaited appearance; damaged
        /// monsters are set up by InitializeMonstersState instead.
        /// </summary>
        private async Task ActiveMonsterState()
        {            
            if (MonsterGameInfo.ActiveMonsterData.TotalHealth == MonsterGameInfo.ActiveMonsterData.Health)
            {
                _gatekeeperProgressBar.Numeric.SetValues(0, 0, MonsterGameInfo.ActiveMonsterData.TotalHealth);
                await _gatekeeperActive.PostStateMachineEventAsync("appearance");
            }                        
        }

        #region event_methods
            /// <summary>
            /// Each method here sends one event to one node's state machine through SendEvent. No
            /// Task comes back to await, unlike the PostStateMachineEventAsync calls the
            /// preparation code uses when it must wait.
            /// </summary>
            public void GatekeeperActive_Default()
            {
                _gatekeeperActive.StateMachine.SendEvent("default");
            }
            public void GatekeeperActive_Appearance()
            {
                _gatekeeperActive.StateMachine.SendEvent("appearance");
            }
            public void GatekeeperActive_Idle()
            {
                _gatekeeperActive.StateMachine.SendEvent("idle");
            }
            public void GatekeeperActive_Idle0()
            {
                _gatekeeperActive.StateMachine.SendEvent("idle0");
            }
            public void GatekeeperActive_Hit()
            {
                _gatekeeperActive.StateMachine.SendEvent("hit");
            }
            public void GatekeeperActive_Hit0()
            {
                _gatekeeperActive.StateMachine.SendEvent("hit0");
            }
            public void GatekeeperActive_HitOuter()
            {
                _gatekeeperActive.StateMachine.SendEvent("hit_outer");
            }
            public void GatekeeperActive_Death()
            {
                _gatekeeperActive.StateMachine.SendEvent("death");
            }
            /// <summary>
            /// The Skin, BlowType, ShotType and ChargeType element methods are the entries run from
            /// _prepereStates for the active monster.
            /// </summary>
            public void Skin_Earth()
            {
                _skin.StateMachine.SendEvent("earth");
            }
            public void Skin_Air()
            {
                _skin.StateMachine.SendEvent("air");
            }
            public void Skin_Fire()
            {
                _skin.StateMachine.SendEvent("fire");
            }
            public void Skin_Water()
            {
                _skin.StateMachine.SendEvent("water");
            }
            public void EarthSpine_Default()
            {
                _earthSpine.StateMachine.SendEvent("default");
            }
            public void EarthSpine_Death()
            {
                _earthSpine.StateMachine.SendEvent("death");
            }
            public void EarthSpine_Appearance()
            {
                _earthSpine.StateMachine.SendEvent("appearance");
            }
            public void EarthSpine_Hit()
            {
                _earthSpine.StateMachine.SendEvent("hit");
            }
            public void EarthSpine_HitOuter()
            {
                _earthSpine.StateMachine.SendEvent("hit_outer");
            }
            public void EarthSpine_Idle()
            {
                _earthSpine.StateMachine.SendEvent("idle");
            }
            public void AirSpine_Default()
            {
                _airSpine.StateMachine.SendEvent("default");
            }
            public void AirSpine_Death()
            {
                _airSpine.StateMachine.SendEvent("death");
            }
            public void AirSpine_Appearance()
            {
                _airSpine.StateMachine.SendEvent("appearance");
            }
            public void AirSpine_Hit()
            {
                _airSpine.StateMachine.SendEvent("hit");
            }
            public void AirSpine_HitOuter()
            {
                _airSpine.StateMachine.SendEvent("hit_outer");
            }
            public void AirSpine_Idle()
            {
                _airSpine.StateMachine.SendEvent("idle");
            }
            public void FireSpine_Default()
            {
                _fireSpine.StateMachine.SendEvent("default");
            }
            public void FireSpine_Death()
            {
                _fireSpine.StateMachine.SendEvent("death");
            }
            public void FireSpine_Appearance()
            {
                _fireSpine.StateMachine.SendEvent("appearance");
            }
            public void FireSpine_Hit()
            {
                _fireSpine.StateMachine.SendEvent("hit");
            }
            public void FireSpine_HitOuter()
            {
                _fireSpine.StateMachine.SendEvent("hit_outer");
            }
            public void FireSpine_Idle()
            {
                _fireSpine.StateMachine.SendEvent("idle");
            }
            public void WaterSpine_Default()
            {
                _waterSpine.StateMachine.SendEvent("default");
            }
            public void WaterSpine_Death()
            {
                _waterSpine.StateMachine.SendEvent("death");
            }
            public void WaterSpine_Appearance()
            {
                _waterSpine.StateMachine.SendEvent("appearance");
            }
            public void WaterSpine_Hit()
            {
                _waterSpine.StateMachine.SendEvent("hit");
            }
            public void WaterSpine_HitOuter()
            {
                _waterSpine.StateMachine.SendEvent("hit_outer");
            }
            public void WaterSpine_Idle()
            {
                _waterSpine.StateMachine.SendEvent("idle");
            }
            /// <summary>
            /// GatekeeperActiveUI_Static is used when a damaged monster is restored; the empty and
            /// appear events are not sent from this class's other methods.
            /// </summary>
            public void GatekeeperActiveUI_Empty()
            {
                _gatekeeperActiveUI.StateMachine.SendEvent("empty");
            }
            public void GatekeeperActiveUI_Static()
            {
                _gatekeeperActiveUI.StateMachine.SendEvent("static");
            }
            public void GatekeeperActiveUI_Appear()
            {
                _gatekeeperActiveUI.StateMachine.SendEvent("appear");
            }
            public void CoinCollectAnim_Init()
            {
                _coinCollectAnim.StateMachine.SendEvent("init");
            }
            public void CoinCollectAnim_Collect()
            {
                _coinCollectAnim.StateMachine.SendEvent("collect");
            }
            public void BlowVideo_Default()
            {
                _blowVideo.StateMachine.SendEvent("default");
            }
            public void BlowVideo_Play()
            {
                _blowVideo.StateMachine.SendEvent("play");
            }
            public void BlowType_Earth()
            {
                _blowType.StateMachine.SendEvent("earth");
            }
            public void BlowType_Air()
            {
                _blowType.StateMachine.SendEvent("air");
            }
            public void BlowType_Fire()
            {
                _blowType.StateMachine.SendEvent("fire");
            }
            public void BlowType_Water()
            {
                _blowType.StateMachine.SendEvent("water");
            }
            public void GatekeeperSounds_Init()
            {
                _gatekeeperSounds.StateMachine.SendEvent("init");
            }
            public void GatekeeperSounds_Appearance()
            {
                _gatekeeperSounds.StateMachine.SendEvent("appearance");
            }
            public void GatekeeperSounds_Death()
            {
                _gatekeeperSounds.StateMachine.SendEvent("death");
            }
            public void MemorialModeContentB_Init()
            {
                _memorialModeContentB.StateMachine.SendEvent("init");
            }
            public void MemorialModeContentB_MemorialMode()
            {
                _memorialModeContentB.StateMachine.SendEvent("memorial_mode");
            }
            public void GryphonMode_Init()
            {
                _gryphonMode.StateMachine.SendEvent("init");
            }
            public void GryphonMode_MemorialMode()
            {
                _gryphonMode.StateMachine.SendEvent("memorial_mode");
            }
            /// <summary>
            /// The gryphon's charge, hit and hit_outer animations are usually played through the
            /// captured enter actions in ShotsAction rather than through these event methods.
            /// </summary>
            public void GryphonSpineRoot_Default()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("default");
            }
            public void GryphonSpineRoot_Charge()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("charge");
            }
            public void GryphonSpineRoot_Hit()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("hit");
            }
            public void GryphonSpineRoot_HitOuter()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("hit_outer");
            }
            public void GryphonSpineRoot_Idle()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("idle");
            }
            public void GryphonSpineRoot_Idle0()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("idle0");
            }
            public void GryphonSpineRoot_Inner()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("inner");
            }
            public void GryphonSpineRoot_IdleRepeat()
            {
                _gryphonSpineRoot.StateMachine.SendEvent("idle_repeat");
            }
            public void MemorialModeContentF_Init()
            {
                _memorialModeContentF.StateMachine.SendEvent("init");
            }
            public void MemorialModeContentF_MemorialMode()
            {
                _memorialModeContentF.StateMachine.SendEvent("memorial_mode");
            }
            public void WheelContainer_Init()
            {
                _wheelContainer.StateMachine.SendEvent("init");
            }
            public void WheelContainer_MemorialMode()
            {
                _wheelContainer.StateMachine.SendEvent("memorial_mode");
            }
            public void WheelSpinningFx_Hide()
            {
                _wheelSpinningFx.StateMachine.SendEvent("hide");
            }
            public void WheelSpinningFx_Spin()
            {
                _wheelSpinningFx.StateMachine.SendEvent("spin");
            }
            public void WheelSpinningFx_StopSpin()
            {
                _wheelSpinningFx.StateMachine.SendEvent("stop_spin");
            }
            public void WheelButton_Spin()
            {
                _wheelButton.StateMachine.SendEvent("spin");
            }
            public void WheelButton_Stop()
            {
                _wheelButton.StateMachine.SendEvent("stop");
            }
            /// <summary>
            /// SpinButton_Up and SpinButton_Dis carry the spin button's visible enabled state for
            /// EnableSpinButton, InitializeSpinCount and OnInitialize.
            /// </summary>
            public void SpinButton_Up()
            {
                _spinButton.StateMachine.SendEvent("up");
            }
            public void SpinButton_Dis()
            {
                _spinButton.StateMachine.SendEvent("dis");
            }
            public void SpinBtnState_NoSpin()
            {
                _spinBtnState.StateMachine.SendEvent("no_spin");
            }
            public void SpinBtnState_Spin()
            {
                _spinBtnState.StateMachine.SendEvent("spin");
            }
            public void SpinBtnFx_Regular()
            {
                _spinBtnFx.StateMachine.SendEvent("regular");
            }
            public void SpinBtnFx_Regular0()
            {
                _spinBtnFx.StateMachine.SendEvent("regular0");
            }
            /// <summary>
            /// Sent at the end of ChargeSpinButton once the full spin count is shown.
            /// </summary>
            public void SpinBtnFx_Activation()
            {
                _spinBtnFx.StateMachine.SendEvent("activation");
            }
            public void StopButton_Up()
            {
                _stopButton.StateMachine.SendEvent("up");
            }
            public void StopButton_Dis()
            {
                _stopButton.StateMachine.SendEvent("dis");
            }
            public void PromoRibbon_Off()
            {
                _promoRibbon.StateMachine.SendEvent("off");
            }
            public void PromoRibbon_On()
            {
                _promoRibbon.StateMachine.SendEvent("on");
            }
            public void GryphonWeapon_Default()
            {
                _gryphonWeapon.StateMachine.SendEvent("default");
            }
            public void GryphonWeapon_Charge()
            {
                _gryphonWeapon.StateMachine.SendEvent("charge");
            }
            public void GryphonWeapon_Hit()
            {
                _gryphonWeapon.StateMachine.SendEvent("hit");
            }
            public void GryphonWeapon_Hit0()
            {
                _gryphonWeapon.StateMachine.SendEvent("hit0");
            }
            public void ChargeType_Earth()
            {
                _chargeType.StateMachine.SendEvent("earth");
            }
            public void ChargeType_Air()
            {
                _chargeType.StateMachine.SendEvent("air");
            }
            public void ChargeType_Fire()
            {
                _chargeType.StateMachine.SendEvent("fire");
            }
            public void ChargeType_Water()
            {
                _chargeType.StateMachine.SendEvent("water");
            }
            public void ShotType_Earth()
            {
                _shotType.StateMachine.SendEvent("earth");
            }
            public void ShotType_Air()
            {
                _shotType.StateMachine.SendEvent("air");
            }
            public void ShotType_Fire()
            {
                _shotType.StateMachine.SendEvent("fire");
            }
            public void ShotType_Water()
            {
                _shotType.StateMachine.SendEvent("water");
            }
            public void ShotSound_Default()
            {
                _shotSound.StateMachine.SendEvent("default");
            }
            public void ShotSound_Play()
            {
                _shotSound.StateMachine.SendEvent("play");
            }
            public void SoundBg_On()
            {
                _soundBg.StateMachine.SendEvent("on");
            }
            public void SoundBg_Off()
            {
                _soundBg.StateMachine.SendEvent("off");
            }
            public void Avatars_Init()
            {
                _avatars.StateMachine.SendEvent("init");
            }
            public void Avatars_MemorialMode()
            {
                _avatars.StateMachine.SendEvent("memorial_mode");
            }
            /// <summary>
            /// The avatar methods send the same events as the StatusStates functions in
            /// OnInitialize, but do not return a Task to await.
            /// </summary>
            public void WaterAvatar_Closed()
            {
                _waterAvatar.StateMachine.SendEvent("closed");
            }
            public void WaterAvatar_Completed()
            {
                _waterAvatar.StateMachine.SendEvent("completed");
            }
            public void WaterAvatar_Active()
            {
                _waterAvatar.StateMachine.SendEvent("active");
            }
            public void FireAvatar_Closed()
            {
                _fireAvatar.StateMachine.SendEvent("closed");
            }
            public void FireAvatar_Completed()
            {
                _fireAvatar.StateMachine.SendEvent("completed");
            }
            public void FireAvatar_Active()
            {
                _fireAvatar.StateMachine.SendEvent("active");
            }
            public void AirAvatar_Closed()
            {
                _airAvatar.StateMachine.SendEvent("closed");
            }
            public void AirAvatar_Completed()
            {
                _airAvatar.StateMachine.SendEvent("completed");
            }
            public void AirAvatar_Active()
            {
                _airAvatar.StateMachine.SendEvent("active");
            }
            public void EarthAvatar_Closed()
            {
                _earthAvatar.StateMachine.SendEvent("closed");
            }
            public void EarthAvatar_Completed()
            {
                _earthAvatar.StateMachine.SendEvent("completed");
            }
            public void EarthAvatar_Active()
            {
                _earthAvatar.StateMachine.SendEvent("active");
            }
            public void GryphonUI_Default()
            {
                _gryphonUI.StateMachine.SendEvent("default");
            }
            public void GryphonUI_Dis()
            {
                _gryphonUI.StateMachine.SendEvent("dis");
            }
            /// <summary>
            /// ShowNextStep moves through page1, page2 and page3; StartWalkthrough sends default.
            /// </summary>
            public void Walkthrough_Default()
            {
                _walkthrough.StateMachine.SendEvent("default");
            }
            public void Walkthrough_Page1()
            {
                _walkthrough.StateMachine.SendEvent("page1");
            }
            public void Walkthrough_Page2()
            {
                _walkthrough.StateMachine.SendEvent("page2");
            }
            public void Walkthrough_Page3()
            {
                _walkthrough.StateMachine.SendEvent("page3");
            }
            public void NextBtn_Up()
            {
                _nextBtn.StateMachine.SendEvent("up");
            }
            public void StarsStatesContainer_Hide()
            {
                _starsStatesContainer.StateMachine.SendEvent("hide");
            }
            /// <summary>
            /// These star-count events match the names that InitializeStars builds from Rarity.
            /// </summary>
            public void StarsStatesContainer_1Stars()
            {
                _starsStatesContainer.StateMachine.SendEvent("1_stars");
            }
            public void StarsStatesContainer_2Stars()
            {
                _starsStatesContainer.StateMachine.SendEvent("2_stars");
            }
            public void StarsStatesContainer_3Stars()
            {
                _starsStatesContainer.StateMachine.SendEvent("3_stars");
            }
            public void StarsStatesContainer_4Stars()
            {
                _starsStatesContainer.StateMachine.SendEvent("4_stars");
            }
            public void StarsStatesContainer_5Stars()
            {
                _starsStatesContainer.StateMachine.SendEvent("5_stars");
            }
            public void StarsStatesContainer_Show()
            {
                _starsStatesContainer.StateMachine.SendEvent("show");
            }
            /// <summary>
            /// ChargeSpinButton posts this same event through the async call so that it can wait
            /// for the flight to end.
            /// </summary>
            public void StarsStatesContainer_FlyingToSpin()
            {
                _starsStatesContainer.StateMachine.SendEvent("flying_to_spin");
            }
            public void Star1_Off()
            {
                _star1.StateMachine.SendEvent("off");
            }
            public void Star1_On()
            {
                _star1.StateMachine.SendEvent("on");
            }
            public void Star2_Off()
            {
                _star2.StateMachine.SendEvent("off");
            }
            public void Star2_On()
            {
                _star2.StateMachine.SendEvent("on");
            }
            public void Star3_Off()
            {
                _star3.StateMachine.SendEvent("off");
            }
            public void Star3_On()
            {
                _star3.StateMachine.SendEvent("on");
            }
            public void Star4_Off()
            {
                _star4.StateMachine.SendEvent("off");
            }
            public void Star4_On()
            {
                _star4.StateMachine.SendEvent("on");
            }
            public void Star5_Off()
            {
                _star5.StateMachine.SendEvent("off");
            }
            public void Star5_On()
            {
                _star5.StateMachine.SendEvent("on");
            }
            public void Mode_Default()
            {
                _mode.StateMachine.SendEvent("default");
            }
            public void Mode_Init()
            {
                _mode.StateMachine.SendEvent("init");
            }
            /// <summary>
            /// SetMemorialMode calls this method.
            /// </summary>
            public void Mode_MemorialMode()
            {
                _mode.StateMachine.SendEvent("memorial_mode");
            }
        #endregion

        /// <summary>
        /// Lookups run parent before child because each nested field is searched under a field set
        /// earlier. Moving a line above its parent's assignment would search a null node.
        /// </summary>
        protected override void InitializeComponents()
        {
            // Only the three layout containers and mode are searched from the whole scene object;
            // every deeper node is found under one of them.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _avatarsScaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("avatarsScaleContainer");
            _scaleContainerForeground = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainerForeground");
            _mode = _sceneObject.FindById<ControlNode>("mode");
            _gatekeeperActive = _scaleContainer.FindById<ControlNode>("gatekeeperActive");
            _memorialModeContentB =  _scaleContainer.FindById<ControlNode>("memorialModeContentB");
            _gryphonMode =  _scaleContainer.FindById<ControlNode>("gryphonMode");
            _memorialModeContentF = _scaleContainer.FindById<ControlNode>("memorialModeContentF");
            _wheelContainer = _scaleContainer.FindById<ControlNode>("wheelContainer");
            _gryphonWeapon = _scaleContainer.FindById<ControlNode>("gryphonWeapon");
            _soundBg = _scaleContainer.FindById<ControlNode>("soundBg");
            _avatars = _avatarsScaleContainer.FindById<ControlNode>("avatars");
            _gryphonUI = _scaleContainerForeground.FindById<ControlNode>("gryphonUI");
            // Nodes nested inside gatekeeperActive: the monster's skin, its UI, the blow video and
            // its sounds.
            _skin = _gatekeeperActive.FindById<ControlNode>("skin");
            _gatekeeperActiveUI = _gatekeeperActive.FindById<ControlNode>("gatekeeperActiveUI");
            _blowVideo = _gatekeeperActive.FindById<ControlNode>("blowVideo");
            _gatekeeperSounds =  _gatekeeperActive.FindById<ControlNode>("gatekeeperSounds");
            _gryphonSpineRoot = _gryphonMode.FindById<ControlNode>("gryphonSpineRoot");
            _wheelHolder = _wheelContainer.FindById<ContainerNode>("wheelHolder");
            _wheelSpinningFx = _wheelContainer.FindById<ControlNode>("wheelSpinningFx");
            _wheelButton =  _wheelContainer.FindById<ControlNode>("wheelButton");
            _promoRibbon = _wheelContainer.FindById<ControlNode>("promoRibbon");
            _chargeType = _gryphonWeapon.FindById<ControlNode>("chargeType");
            _shotType = _gryphonWeapon.FindById<ControlNode>("shotType");
            _shotSound = _gryphonWeapon.FindById<ControlNode>("shotSound");
            _waterAvatar =  _avatars.FindById<ControlNode>("waterAvatar");
            _fireAvatar =  _avatars.FindById<ControlNode>("fireAvatar");
            _airAvatar =  _avatars.FindById<ControlNode>("airAvatar");
            _earthAvatar =  _avatars.FindById<ControlNode>("earthAvatar");
            _walkthrough =  _gryphonUI.FindById<ControlNode>("walkthrough");
            _starsStatesContainer =  _gryphonUI.FindById<ControlNode>("starsStatesContainer");
            _earthSpine =  _skin.FindById<ControlNode>("earthSpine");
            _airSpine =  _skin.FindById<ControlNode>("airSpine");
            _fireSpine =  _skin.FindById<ControlNode>("fireSpine");
            _waterSpine =  _skin.FindById<ControlNode>("waterSpine");
            _gatekeeperProgressBar = _gatekeeperActiveUI.FindById<ProgressBarNode>("gatekeeperProgressBar");
            _coinCollectAnim =  _gatekeeperActiveUI.FindById<ControlNode>("coinCollectAnim");
            _blowType =  _blowVideo.FindById<ControlNode>("blowType");
            _spinButton =  _wheelButton.FindById<ButtonNode>("spinButton");
            _stopButton =  _wheelButton.FindById<ButtonNode>("stopButton");
            _promoMultiplierTxt =  _promoRibbon.FindById<BitmapTextNode>("promoMultiplierTxt");
            _nextBtn =  _walkthrough.FindById<ButtonNode>("nextBtn");
            _star1 =  _starsStatesContainer.FindById<ControlNode>("star1");
            _star2 =  _starsStatesContainer.FindById<ControlNode>("star2");
            _star3 =  _starsStatesContainer.FindById<ControlNode>("star3");
            _star4 =  _starsStatesContainer.FindById<ControlNode>("star4");
            _star5 =  _starsStatesContainer.FindById<ControlNode>("star5");
            // The gatekeeper UI and the walkthrough each hold a node with id nameTxt, and each
            // avatar holds its own rewardTxt, so the parent decides which node a field gets.
            _gatekeeperActiveUInameTxt =  _gatekeeperActiveUI.FindById<BitmapTextNode>("nameTxt");
            _walkthroughnameTxt =  _walkthrough.FindById<BitmapTextNode>("nameTxt");
            _gatekeeperActiveUIrewardTxt =  _gatekeeperActiveUI.FindById<BitmapTextNode>("rewardTxt");
            _waterAvatarrewardTxt =  _waterAvatar.FindById<BitmapTextNode>("rewardTxt");
            _fireAvatarrewardTxt =  _fireAvatar.FindById<BitmapTextNode>("rewardTxt");
            _airAvatarrewardTxt =  _airAvatar.FindById<BitmapTextNode>("rewardTxt");
            _earthAvatarrewardTxt =  _earthAvatar.FindById<BitmapTextNode>("rewardTxt");
            _spinBtnState =  _spinButton.FindById<ControlNode>("spinBtnState");
            _spinBtnFx =  _spinButton.FindById<ControlNode>("spinBtnFx");
            _spinTxt =  _spinBtnState.FindById<BitmapTextNode>("spinTxt");

            // The base runs only after every field above is assigned.
            base.InitializeComponents();
        }

        /// <summary>
        /// Mirrors the event names used in the methods above. Those methods use their own string
        /// literals, so editing a constant here does not change what they send.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Appearance = "appearance";
            public const string Idle = "idle";
            public const string Idle0 = "idle0";
            public const string Hit = "hit";
            public const string Hit0 = "hit0";
            public const string HitOuter = "hit_outer";
            public const string Death = "death";
            public const string Earth = "earth";
            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Empty = "empty";
            public const string Static = "static";
            public const string Appear = "appear";
            public const string Init = "init";
            public const string Collect = "collect";
            public const string Play = "play";
            public const string MemorialMode = "memorial_mode";
            public const string Charge = "charge";
            public const string Inner = "inner";
            public const string IdleRepeat = "idle_repeat";
            public const string Hide = "hide";
            public const string Spin = "spin";
            public const string StopSpin = "stop_spin";
            public const string Stop = "stop";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string NoSpin = "no_spin";
            public const string Regular = "regular";
            public const string Regular0 = "regular0";
            public const string Activation = "activation";
            public const string Off = "off";
            public const string On = "on";
            public const string Closed = "closed";
            public const string Completed = "completed";
            public const string Active = "active";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            /// <summary>
            /// The N prefix is needed because a C# identifier cannot start with a digit; the values
            /// keep the digit-first event names.
            /// </summary>
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
            public const string Show = "show";
            public const string FlyingToSpin = "flying_to_spin";
        }
    }
}
