/*
 * Runs a wheel minigame page built from scene nodes. InitializeComponents finds every node by id,
 * and OnInitialize caches the enter actions of the gryphon and weapon states and fills the
 * per-character lookup tables. The overrides of MiniGamePageUiControlBase then read
 * MonsterGameInfo and turn spin counts, stars and character health into button text, state-machine
 * events and progress-bar values. A shot plays as one interval sequence: charge, hits,
 * progress-bar fill, then a finishing animation. Most visual changes are named events sent to node
 * state machines; the names are in States and the one-line wrappers of ExpectedFunctions send
 * them. A counter advanced from the next button tracks a three-step walkthrough.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Ext.Actions;
using Slots.Common.Scene.Resources;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Fsm;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.MiniGame
{
    [SceneResource("LantavexJourney/MiniGame/sceneGame.object", SceneAspect.Logic)]
    public class LantavexJourneyMinigamePageUiControl : MiniGamePageUiControlBase
    {
        /// <summary>
        /// Names of states and events in the scene's state machines. Each string is used as
        /// written, so it must match the id in the scene exactly. One value can be both a state id
        /// for FindStateById and an event name for SendEvent or PostStateMachineEvent. For example,
        /// Hit is looked up on _gryphonSpineRoot in OnInitialize and also sent to that node by
        /// GryphonSpineRoot_Hit.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string MemorialMode = "memorial_mode";
            public const string NotCollected = "notCollected";
            public const string Collected = "collected";
            public const string Character1 = "character1";
            public const string Character2 = "character2";
            public const string Character3 = "character3";
            public const string Character4 = "character4";
            public const string Character5 = "character5";
            public const string Off = "off";
            public const string On = "on";
            public const string Default = "default";
            public const string Charge = "charge";
            public const string Hit = "hit";
            public const string Hit0 = "hit0";
            public const string HitOuter = "hit_outer";
            public const string Idle = "idle";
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
            public const string Earth = "earth";
            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Play = "play";
            public const string Closed = "closed";
            public const string Completed = "completed";
            public const string Active = "active";
            public const string TwoPrice = "two_price";
            public const string Violet = "violet";
            public const string Yellow = "yellow";
            public const string White = "white";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            /// <summary>
            /// InitializeStars builds these five names at run time as the rarity followed by
            /// _stars, so they must keep exactly this form. The StarsStatesContainer_NStars
            /// wrappers send the same strings.
            /// </summary>
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
            public const string Show = "show";
            public const string FlyingToSpin = "flying_to_spin";
        }

        /// <summary>
        /// Enter actions of the gryphon's Charge, Hit and HitOuter states. OnInitialize looks them
        /// up once so that ShotsAction can place them in interval sequences instead of sending
        /// events. Every shot and every ShotsAction call reuses the same instances.
        /// </summary>
        private AbstractIntervalAction _gryphonCharge;
        private AbstractIntervalAction _gryphonHit;
        private AbstractIntervalAction _gryphonHitOuter;

        /// <summary>
        /// Enter actions of the hit-effects node's Hit and Hit0 states. In HitAction the first runs
        /// together with the gryphon hit and the second runs after it.
        /// </summary>
        private AbstractIntervalAction _gryphonHitEffectsHit;
        private AbstractIntervalAction _gryphonHitEffectsHit0;

        /// <summary>
        /// Enter actions of the weapon node's Charge, Hit and Hit0 states. ShotsAction and
        /// HitAction pair each one with the gryphon action of the same name.
        /// </summary>
        private AbstractIntervalAction _hitControlCharge;
        private AbstractIntervalAction _hitControlHit;
        private AbstractIntervalAction _hitControlHit0;

        /// <summary>
        /// Enter action of the Collected state on _gatekeeperActive. ShotsAction adds it to the
        /// finishing step only when the shot defeats the active character.
        /// </summary>
        private AbstractIntervalAction _heroCollected;
        /// <summary>
        /// Handles to scene nodes. InitializeComponents assigns all of them by id, and the rest of
        /// the class reads them afterwards. Any member that runs before that lookup finds these
        /// fields null.
        /// </summary>
        protected BoundsLayoutElementNode _scaleContainer;
        protected BoundsLayoutElementNode _avatarsScaleContainer;
        protected BoundsLayoutElementNode _scaleContainerForeground;
        protected ControlNode _mode;
        /// <summary>
        /// RefreshSpinButton makes this widget accept every touch and forwards each touch as
        /// OnScreenTouched.
        /// </summary>
        protected WidgetNode _fakeBtn;
        protected ControlNode _gatekeeperMode;
        protected ControlNode _memorialModeContentB;
        protected ControlNode _gryphonMode;
        protected ControlNode _gryphonHitEffects;
        protected ControlNode _memorialModeContentF;
        protected ControlNode _wheelContainer;
        protected ControlNode _gryphonWeapon;
        protected ControlNode _soundBg;
        protected ControlNode _avatars;
        protected ControlNode _gryphonUI;
        protected ControlNode _gatekeeperActive;
        protected ControlNode _gryphonSpineRoot;
        /// <summary>
        /// Parent of the wheel node passed to SetWheel. RemoveWheel removes all of its children,
        /// not just the wheel that was added last.
        /// </summary>
        protected ContainerNode _wheelHolder;
        protected ControlNode _wheelSpinningFx;
        protected ControlNode _wheelButton;
        protected ControlNode _promoRibbon;
        protected ControlNode _chargeType;
        protected ControlNode _shotSound;
        protected ControlNode _characterAvatar5;
        protected ControlNode _characterAvatar4;
        protected ControlNode _characterAvatar3;
        protected ControlNode _characterAvatar2;
        protected ControlNode _characterAvatar1;
        protected ControlNode _walkthrough;
        protected ControlNode _starsStatesContainer;
        protected ControlNode _skin;
        /// <summary>
        /// The spin button has two separate switches: a Disabled flag, which PrepareToStart and
        /// ShowNextStep set directly, and a state machine, which SpinButton_Up and SpinButton_Dis
        /// drive. Changing one does not change the other.
        /// </summary>
        protected ButtonNode _spinButton;
        protected ButtonNode _stopButton;
        protected BitmapTextNode _promoMultiplierTxt;
        protected BitmapTextNode _nameTxt;
        protected ButtonNode _nextBtn;
        protected ControlNode _sparkle1;
        protected ControlNode _sparkle2;
        protected ControlNode _sparkle3;
        protected ControlNode _sparkle4;
        protected ControlNode _sparkle5;
        protected ControlNode _characterAvatar5rewardTxtStates;
        protected ControlNode _characterAvatar4rewardTxtStates;
        protected ControlNode _characterAvatar3rewardTxtStates;
        protected ControlNode _characterAvatar2rewardTxtStates;
        protected ControlNode _characterAvatar1rewardTxtStates;
        protected ControlNode _characterAvatar5rewardTxtColor;
        protected ControlNode _characterAvatar4rewardTxtColor;
        protected ControlNode _characterAvatar3rewardTxtColor;
        protected ControlNode _characterAvatar2rewardTxtColor;
        protected ControlNode _characterAvatar1rewardTxtColor;
        /// <summary>
        /// _pbCharacter1 is looked up as a RenderStatesNode and the other four as ContainerNode.
        /// After InitializeComponents, only their progressBar children are used.
        /// </summary>
        protected RenderStatesNode _pbCharacter1;
        protected ContainerNode _pbCharacter2;
        protected ContainerNode _pbCharacter3;
        protected ContainerNode _pbCharacter4;
        protected ContainerNode _pbCharacter5;
        protected ControlNode _spinBtnState;
        protected ControlNode _spinBtnFx;
        protected ControlNode _textColor5;
        protected ControlNode _textColor4;
        protected ControlNode _textColor3;
        protected ControlNode _textColor2;
        protected ControlNode _textColor1;
        /// <summary>
        /// The old reward text of each avatar. OnInitialize stores it in that character's
        /// MonsterNode entry as InitialRewardTextNode.
        /// </summary>
        protected BitmapTextNode _characterAvatar5rewardTxtStatesrewardOldTxt;
        protected BitmapTextNode _characterAvatar4rewardTxtStatesrewardOldTxt;
        protected BitmapTextNode _characterAvatar3rewardTxtStatesrewardOldTxt;
        protected BitmapTextNode _characterAvatar2rewardTxtStatesrewardOldTxt;
        protected BitmapTextNode _characterAvatar1rewardTxtStatesrewardOldTxt;
        protected BitmapTextNode _spinTxt;
        /// <summary>
        /// One progress bar per character, reached by character type through _heroesProgressBar.
        /// ProgressStarWay animates these bars, and ActiveMonsterState and InitializeMonstersState
        /// set their values.
        /// </summary>
        protected ProgressBarNode _pbCharacter1progressBar;
        protected ProgressBarNode _pbCharacter2progressBar;
        protected ProgressBarNode _pbCharacter3progressBar;
        protected ProgressBarNode _pbCharacter4progressBar;
        protected ProgressBarNode _pbCharacter5progressBar;
        /// <summary>
        /// The rewardTxt node under each textColor node. It becomes RewardTextNode in that
        /// character's MonsterNode entry.
        /// </summary>
        protected BitmapTextNode _textColor5rewardTxt;
        protected BitmapTextNode _textColor4rewardTxt;
        protected BitmapTextNode _textColor3rewardTxt;
        protected BitmapTextNode _textColor2rewardTxt;
        protected BitmapTextNode _textColor1rewardTxt;
        /// <summary>
        /// Star nodes inside the five progress bars, as InitializeComponents looks them up: 1 to 21
        /// in the first bar, 22 to 43 in the second, 44 to 63 in the third, 64 to 84 in the fourth
        /// and 85 to 104 in the fifth. The StarN_On and StarN_Off wrappers switch them.
        /// </summary>
        protected ControlNode _star_1;
        protected ControlNode _star_2;
        protected ControlNode _star_3;
        protected ControlNode _star_4;
        protected ControlNode _star_5;
        protected ControlNode _star_6;
        protected ControlNode _star_7;
        protected ControlNode _star_8;
        protected ControlNode _star_9;
        protected ControlNode _star_10;
        protected ControlNode _star_11;
        protected ControlNode _star_12;
        protected ControlNode _star_13;
        protected ControlNode _star_14;
        protected ControlNode _star_15;
        protected ControlNode _star_16;
        protected ControlNode _star_17;
        protected ControlNode _star_18;
        protected ControlNode _star_19;
        protected ControlNode _star_20;
        protected ControlNode _star_21;
        protected ControlNode _star_22;
        protected ControlNode _star_23;
        protected ControlNode _star_24;
        protected ControlNode _star_25;
        protected ControlNode _star_26;
        protected ControlNode _star_27;
        protected ControlNode _star_28;
        protected ControlNode _star_29;
        protected ControlNode _star_30;
        protected ControlNode _star_31;
        protected ControlNode _star_32;
        protected ControlNode _star_33;
        protected ControlNode _star_34;
        protected ControlNode _star_35;
        protected ControlNode _star_36;
        protected ControlNode _star_37;
        protected ControlNode _star_38;
        protected ControlNode _star_39;
        protected ControlNode _star_40;
        protected ControlNode _star_41;
        protected ControlNode _star_42;
        protected ControlNode _star_43;
        protected ControlNode _star_44;
        protected ControlNode _star_45;
        protected ControlNode _star_46;
        protected ControlNode _star_47;
        protected ControlNode _star_48;
        protected ControlNode _star_49;
        protected ControlNode _star_50;
        protected ControlNode _star_51;
        protected ControlNode _star_52;
        protected ControlNode _star_53;
        protected ControlNode _star_54;
        protected ControlNode _star_55;
        protected ControlNode _star_56;
        protected ControlNode _star_57;
        protected ControlNode _star_58;
        protected ControlNode _star_59;
        protected ControlNode _star_60;
        protected ControlNode _star_61;
        protected ControlNode _star_62;
        protected ControlNode _star_63;
        protected ControlNode _star_64;
        protected ControlNode _star_65;
        protected ControlNode _star_66;
        protected ControlNode _star_67;
        protected ControlNode _star_68;
        protected ControlNode _star_69;
        protected ControlNode _star_70;
        protected ControlNode _star_71;
        protected ControlNode _star_72;
        protected ControlNode _star_73;
        protected ControlNode _star_74;
        protected ControlNode _star_75;
        protected ControlNode _star_77;
        protected ControlNode _star_76;
        protected ControlNode _star_78;
        protected ControlNode _star_79;
        protected ControlNode _star_80;
        protected ControlNode _star_81;
        protected ControlNode _star_82;
        protected ControlNode _star_83;
        protected ControlNode _star_84;
        protected ControlNode _star_85;
        protected ControlNode _star_86;
        protected ControlNode _star_87;
        protected ControlNode _star_88;
        protected ControlNode _star_89;
        protected ControlNode _star_90;
        protected ControlNode _star_91;
        protected ControlNode _star_92;
        protected ControlNode _star_93;
        protected ControlNode _star_94;
        protected ControlNode _star_95;
        protected ControlNode _star_96;
        protected ControlNode _star_97;
        protected ControlNode _star_98;
        protected ControlNode _star_99;
        protected ControlNode _star_100;
        protected ControlNode _star_101;
        protected ControlNode _star_102;
        protected ControlNode _star_103;
        protected ControlNode _star_104;
        /// <summary>
        /// Every event is raised with ?., so an event with no subscriber does nothing. The spin and
        /// stop events come from button clicks wired in OnInitialize. OnScreenTouched comes from
        /// the fake button handler added in RefreshSpinButton.
        /// </summary>
        public override event System.Action OnSpinButtonClicked;
        public override event System.Action OnScreenTouched;
        public override event System.Action OnStopButtonClicked;
        /// <summary>
        /// Raised by InitializeSpinCount when the count is positive, and by UpdateSpinsState on
        /// every call. ChargeSpinButton calls both, so that path can raise it twice.
        /// </summary>
        public override event System.Action GameReadyForSpin;
        /// <summary>
        /// Raised once per shot from inside the hit sequence. Its argument is the gryphon hit
        /// action's DurationInMilliseconds, cast to int.
        /// </summary>
        public override event System.Action<int> OnHitAction;

        /// <summary>
        /// Maps each of the five character types to its progress bar. OnInitialize fills it once. A
        /// type outside those five makes any indexer lookup throw KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<MonsterNameType, ProgressBarNode> _heroesProgressBar =
            new Dictionary<MonsterNameType, ProgressBarNode>();
        /// <summary>
        /// Maps each character type to the Skin_CharacterN method that switches _skin to that
        /// character. InitializeMonstersState invokes the entry for the active character.
        /// </summary>
        private readonly IDictionary<MonsterNameType, System.Action> _heroesRevealed = new Dictionary<MonsterNameType, System.Action>();

        /// <summary>
        /// Fill duration for each character. ProgressStarWay casts it to int and passes it as the
        /// last argument of every bar animation for that character.
        /// </summary>
        private readonly IDictionary<MonsterNameType, ProgressBarDuration> _heroesProgressBarDurations =
            new Dictionary<MonsterNameType, ProgressBarDuration>();

        /// <summary>
        /// Walkthrough step for ShowNextStep. It starts at 1 and grows by one on every call. Only
        /// values 1 to 3 do any work; higher values only increase it again.
        /// </summary>
        private int _walkthroughStepNumber = 1;

        /// <summary>
        /// Ensures RefreshSpinButton subscribes to _fakeBtn.TouchEvent only once. The handler is
        /// never removed, so it stays attached for the life of the node.
        /// </summary>
        private bool _fakeBtnTouchSubscribed;

        public LantavexJourneyMinigamePageUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Wires up behaviour once the nodes are in place. It shows the spin button disabled, hooks
        /// up the next button, caches the state enter actions and fills the per-character tables.
        /// Each Dictionary.Add on the local tables throws ArgumentException if the key is already
        /// present, so this method can run only once per instance.
        /// </summary>
        protected override void OnInitialize()
        {
            // Runs the base setup first, so whatever the base prepares there exists before entries
            // are added to _monstersNodes and handlers are attached.
            base.OnInitialize();
            // Only the spin button's state machine is set here, to Dis. Its Disabled flag is left
            // as it is.
            EnableSpinButton(false);

            // Subscribed as a method group so that step 3 of ShowNextStep can detach exactly this
            // delegate with -=. A lambda attached here could not be removed that way.
            _nextBtn.Clicked += ShowNextStep;

            // Each lookup takes the EnterAction of a named state so the animation can be played
            // inside interval sequences. The result is used without a null check, so every listed
            // state id must exist in that node's state machine.
            _gryphonCharge = _gryphonSpineRoot.StateMachine.FindStateById(States.Charge).EnterAction;
            _gryphonHit = _gryphonSpineRoot.StateMachine.FindStateById(States.Hit).EnterAction;
            _gryphonHitOuter = _gryphonSpineRoot.StateMachine.FindStateById(States.HitOuter).EnterAction;

            _gryphonHitEffectsHit = _gryphonHitEffects.StateMachine.FindStateById(States.Hit).EnterAction;
            _gryphonHitEffectsHit0 = _gryphonHitEffects.StateMachine.FindStateById(States.Hit0).EnterAction;

            _hitControlCharge = _gryphonWeapon.StateMachine.FindStateById(States.Charge).EnterAction;
            _hitControlHit = _gryphonWeapon.StateMachine.FindStateById(States.Hit).EnterAction;
            _hitControlHit0 = _gryphonWeapon.StateMachine.FindStateById(States.Hit0).EnterAction;

            // The Collected enter action on the gatekeeper node. ShotsAction later runs it in
            // parallel with HitOuter when a shot defeats the character.
            _heroCollected = _gatekeeperActive.StateMachine.FindStateById(States.Collected).EnterAction;

            // Registers the UI hooks for the first character. Each MonsterStatus maps to a
            // function that returns a task. Lock turns the reward text White, Completed and Active
            // post the matching event to the avatar, and ShowInitialPriceAction sets up the
            // two-price layout. The lambdas read the fields when they are invoked, not when they
            // are built.
            _monstersNodes.Add(MonsterNameType.Character1, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>
                {
                    {MonsterStatus.Lock, () => SetAvatarLockedState(_textColor1)},
                    {MonsterStatus.Completed, () => _characterAvatar1.PostStateMachineEventAsync(States.Completed)},
                    {MonsterStatus.Active, () => _characterAvatar1.PostStateMachineEventAsync(States.Active)}
                },
                InitialRewardTextNode = _characterAvatar1rewardTxtStatesrewardOldTxt,
                RewardTextNode = _textColor1rewardTxt,
                ShowInitialPriceAction = () => SetInitialPriceText(_characterAvatar1, _characterAvatar1rewardTxtStates, _textColor1)
            });
            // Same hooks for the second character, wired to the avatar2, textColor2 and avatar2
            // reward nodes. Every node in an entry must carry the same index, or one character's
            // status would change another's display.
            _monstersNodes.Add(MonsterNameType.Character2, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>
                {
                    {MonsterStatus.Lock, () => SetAvatarLockedState(_textColor2)},
                    {MonsterStatus.Completed, () => _characterAvatar2.PostStateMachineEventAsync(States.Completed)},
                    {MonsterStatus.Active, () => _characterAvatar2.PostStateMachineEventAsync(States.Active)}
                },
                InitialRewardTextNode = _characterAvatar2rewardTxtStatesrewardOldTxt,
                RewardTextNode = _textColor2rewardTxt,
                ShowInitialPriceAction = () => SetInitialPriceText(_characterAvatar2, _characterAvatar2rewardTxtStates, _textColor2)
                
            });
            // Hooks for the third character, built the same way from the nodes with index 3.
            _monstersNodes.Add(MonsterNameType.Character3, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>
                {
                    {MonsterStatus.Lock, () => SetAvatarLockedState(_textColor3)},
                    {MonsterStatus.Completed, () => _characterAvatar3.PostStateMachineEventAsync(States.Completed)},
                    {MonsterStatus.Active, () => _characterAvatar3.PostStateMachineEventAsync(States.Active)}
                },
                InitialRewardTextNode = _characterAvatar3rewardTxtStatesrewardOldTxt,
                RewardTextNode = _textColor3rewardTxt,
                ShowInitialPriceAction = () => SetInitialPriceText(_characterAvatar3, _characterAvatar3rewardTxtStates, _textColor3)
                
            });
            // Hooks for the fourth character, built the same way from the nodes with index 4.
            _monstersNodes.Add(MonsterNameType.Character4, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>
                {
                    {MonsterStatus.Lock, () => SetAvatarLockedState(_textColor4)},
                    {MonsterStatus.Completed, () => _characterAvatar4.PostStateMachineEventAsync(States.Completed)},
                    {MonsterStatus.Active, () => _characterAvatar4.PostStateMachineEventAsync(States.Active)}
                },
                InitialRewardTextNode = _characterAvatar4rewardTxtStatesrewardOldTxt,
                RewardTextNode = _textColor4rewardTxt,
                ShowInitialPriceAction = () => SetInitialPriceText(_characterAvatar4, _characterAvatar4rewardTxtStates, _textColor4)
                
            });
            // Hooks for the fifth character, built the same way from the nodes with index 5.
            _monstersNodes.Add(MonsterNameType.Character5, new MonsterNode
            {
                StatusStates = new Dictionary<MonsterStatus, System.Func<Task>>
                {
                    {MonsterStatus.Lock, () => SetAvatarLockedState(_textColor5)},
                    {MonsterStatus.Completed, () => _characterAvatar5.PostStateMachineEventAsync(States.Completed)},
                    {MonsterStatus.Active, () => _characterAvatar5.PostStateMachineEventAsync(States.Active)}
                },
                InitialRewardTextNode = _characterAvatar5rewardTxtStatesrewardOldTxt,
                RewardTextNode = _textColor5rewardTxt,
                ShowInitialPriceAction = () => SetInitialPriceText(_characterAvatar5, _characterAvatar5rewardTxtStates, _textColor5)
                
            });
            
            // Skin switchers for each character type. InitializeMonstersState picks the active
            // character's entry and invokes it.
            _heroesRevealed.Add(MonsterNameType.Character1, Skin_Character1);
            _heroesRevealed.Add(MonsterNameType.Character2, Skin_Character2);
            _heroesRevealed.Add(MonsterNameType.Character3, Skin_Character3);
            _heroesRevealed.Add(MonsterNameType.Character4, Skin_Character4);
            _heroesRevealed.Add(MonsterNameType.Character5, Skin_Character5);

            // Progress bars registered for each character type, in the same order as the avatars
            // above.
            _heroesProgressBar.Add(MonsterNameType.Character1, _pbCharacter1progressBar);
            _heroesProgressBar.Add(MonsterNameType.Character2, _pbCharacter2progressBar);
            _heroesProgressBar.Add(MonsterNameType.Character3, _pbCharacter3progressBar);
            _heroesProgressBar.Add(MonsterNameType.Character4, _pbCharacter4progressBar);
            _heroesProgressBar.Add(MonsterNameType.Character5, _pbCharacter5progressBar);

            // A fill duration for each character, taken from ProgressBarDuration. ProgressStarWay
            // reads these, so each character's bar can fill at its own pace.
            _heroesProgressBarDurations.Add(MonsterNameType.Character1, ProgressBarDuration.FirstHeroProgressBarFillingDuration);
            _heroesProgressBarDurations.Add(MonsterNameType.Character2, ProgressBarDuration.SecondHeroProgressBarFillingDuration);
            _heroesProgressBarDurations.Add(MonsterNameType.Character3, ProgressBarDuration.ThirdHeroProgressBarFillingDuration);
            _heroesProgressBarDurations.Add(MonsterNameType.Character4, ProgressBarDuration.FourthHeroProgressBarFillingDuration);
            _heroesProgressBarDurations.Add(MonsterNameType.Character5, ProgressBarDuration.FifthHeroProgressBarFillingDuration);

            // Forwards button clicks as this control's events. A click with no subscriber does
            // nothing.
            _spinButton.Clicked += () => OnSpinButtonClicked?.Invoke();
            _stopButton.Clicked += () => OnStopButtonClicked?.Invoke();
            // Starts the gryphon in its repeating idle state. MainCharacterIdleState sends the
            // same event later.
            GryphonSpineRoot_IdleRepeat();
        }

        /// <summary>
        /// Switches the avatar's reward text to the two-price layout. It then sets the text colour
        /// to Violet, but only when the avatar is not already in its Active state; for an active
        /// avatar only TwoPrice is posted and the colour is left unchanged.
        /// </summary>
        private void SetInitialPriceText(ControlNode avatarNode, ControlNode rewardStateNode, ControlNode textNode)
        {
            rewardStateNode.PostStateMachineEvent(States.TwoPrice);
            if(avatarNode.IsInState(States.Active)) return;
            textNode.PostStateMachineEvent(States.Violet);
        }

        /// <summary>
        /// Lock handling for one character changes only the reward text colour, to White. The
        /// returned task comes from the async post, so the status hook can be awaited.
        /// </summary>
        private Task SetAvatarLockedState(ControlNode textNode)
        {
            return textNode.PostStateMachineEventAsync(States.White);
        }

        /// <summary>
        /// Writes the count followed by a one-character suffix: '$' when the count is above 1 and
        /// '#' otherwise. For example, 3 gives '3$', 1 gives '1#' and 0 gives '0#'.
        /// InitializeSpinCount and UpdateSpinsState build the same text.
        /// </summary>
        public override void UpdateSpinCount(int spinCount)
        {
            _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
        }

        /// <summary>
        /// Moves only the spin button's state machine between Up and Dis. The Disabled flag stays
        /// as it was.
        /// </summary>
        public override void EnableSpinButton(bool value)
        {
            if(value) SpinButton_Up();
            else SpinButton_Dis();
        }

        /// <summary>
        /// Sets Visible and Hidden to opposite values, so after this call the two flags of the stop
        /// button always agree.
        /// </summary>
        public override void EnableStopButton(bool value)
        {
            _stopButton.Visible = value;
            _stopButton.Hidden = !value;
        }

        public override void EnableBgSound(bool value)
        {
            if (value)
                SoundBg_On();
            else
                SoundBg_Off();
        }

        /// <summary>
        /// Resets the walkthrough node to Default. _walkthroughStepNumber is not reset, so a second
        /// walkthrough carries on from the counter's current value.
        /// </summary>
        public override void StartWalkthrough()
        {
            Walkthrough_Default();
        }

        /// <summary>
        /// Has the same effect as clicking the next button. Unlike the click, this path still works
        /// after step 3 detaches the handler, but from step 4 on ShowNextStep only increases the
        /// counter.
        /// </summary>
        public override void ShowWalkthroughNextStep()
        {
            ShowNextStep();
        }

        /// <summary>
        /// Puts the gryphon back in Default and then switches the mode node to MemorialMode. The
        /// memorial wrappers for the other nodes are not called here.
        /// </summary>
        public override void SetMemorialMode()
        {
            GryphonSpineRoot_Default();
            Mode_MemorialMode();
        }

        /// <summary>
        /// Performs only the progress-bar reset from ActiveMonsterState, and returns a task that is
        /// already complete.
        /// </summary>
        public override Task PrepareDisabledState()
        {
            return ActiveMonsterState();
        }

        /// <summary>
        /// Prepares the page before play. It disables the spin button, shows the earned stars,
        /// resets the bar if the character is at full health, then shows the spin count. Disabled
        /// is cleared only after every await has finished; there is no try/finally, so if one of
        /// them throws, the button stays disabled.
        /// </summary>
        public override async Task PrepareToStart()
        {
            _spinButton.Disabled = true;
            await InitializeStars();
            await ActiveMonsterState();
            // When spins were earned, ChargeSpinButton shows the count without them first and then
            // the full count. When none were earned, the final count is shown at once. For
            // example, SpinCount 5 with ObtainedSpins 2 shows 3 and then 5.
            if (MonsterGameInfo.ObtainedSpins != 0)
            {
                await ChargeSpinButton();
            }
            else
            {
                InitializeSpinCount(MonsterGameInfo.SpinCount);
            }

            _spinButton.Disabled = false;
        }

        public override void SetWheel(AbstractNode wheelNode)
        {
            _wheelHolder.AddChild(wheelNode);
        }

        public override void RemoveWheel()
        {
            _wheelHolder.RemoveAllChildren();
        }

        public override void WheelStartSpinningFx()
        {
            WheelSpinningFx_Spin();
        }

        /// <summary>
        /// Makes the full-screen fake button take every touch and report it as OnScreenTouched,
        /// then shows the spin look and the current count. The touch handler is added to the node
        /// only once.
        /// </summary>
        public override void RefreshSpinButton()
        {
            // AcceptAllTouchEvent is applied on every call, while the handler below is added only
            // once because of the flag.
            _fakeBtn.AcceptAllTouchEvent();
            // Without this flag, every refresh would add another handler, and a single touch would
            // raise OnScreenTouched once for each refresh made so far.
            if (!_fakeBtnTouchSubscribed)
            {
                _fakeBtn.TouchEvent += (node, touchEvent) => OnScreenTouched?.Invoke();
                _fakeBtnTouchSubscribed = true;
            }
            // Puts the button back in its Spin look and rewrites the count from
            // MonsterGameInfo.SpinCount. Unlike InitializeSpinCount, it does not send Up and does
            // not raise GameReadyForSpin.
            SpinBtnState_Spin();
            UpdateSpinCount(MonsterGameInfo.SpinCount);
        }

        public override void WheelStopSpinningFx()
        {
            WheelSpinningFx_StopSpin();
        }

        /// <summary>
        /// Calls MonstertsStates, shows the active character's skin, and loads that character's bar
        /// from TotalDamage and TotalHealth, but only when the character has taken damage. The
        /// full-health case is left to ActiveMonsterState, which fills the same bar with 0 in the
        /// TotalDamage slot. Between them, both cases are covered.
        /// </summary>
        protected override void InitializeMonstersState()
        {
            MonstertsStates();
            // The indexer throws KeyNotFoundException if the active character's type is not one of
            // the five registered in OnInitialize.
            _heroesRevealed[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType].Invoke();
            if (MonsterGameInfo.ActiveMonsterData.Health != MonsterGameInfo.ActiveMonsterData.TotalHealth)
            {
                _heroesProgressBar[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType].Numeric.SetValues(0f, MonsterGameInfo.ActiveMonsterData.TotalDamage, MonsterGameInfo.ActiveMonsterData.TotalHealth);
            }
        }

        /// <summary>
        /// A multiplier of 1 or less changes nothing here, so the ribbon and its text stay as the
        /// scene or an earlier call left them. For example, a multiplier of 3 writes '3' and
        /// switches the ribbon On.
        /// </summary>
        protected override void InitializePromotionMode()
        {
            if (MonsterGameInfo.PromotionMultiplier > 1)
            {
                _promoMultiplierTxt.TextRenderer.Text = MonsterGameInfo.PromotionMultiplier.ToString();
                PromoRibbon_On();
            }
        }

        /// <summary>
        /// Builds the whole shot animation but does not start it. It has four steps played in
        /// order: gryphon and weapon charge together, then every hit, then the bar fill for every
        /// hit, then the finish. The bar fills only after all hits, not between them. The finish is
        /// HitOuter alone, or HitOuter together with the Collected enter action when isDefeated is
        /// true.
        /// </summary>
        protected override SequenceInterval ShotsAction(int shotsCount, int damage, bool isDefeated)
        {
            return new SequenceInterval(
            new ParallelInterval(_gryphonCharge, _hitControlCharge),
            new ParallelInterval(HitAction(shotsCount)),
            new ParallelInterval(ProgressStarWay(shotsCount, damage)),
            isDefeated ? new ParallelInterval(_heroCollected, _gryphonHitOuter) : new ParallelInterval(_gryphonHitOuter)
        );
        }

        /// <summary>
        /// Makes one sub-sequence per shot, played in order. Each starts with the gryphon hit, the
        /// hit effect, a callback that raises OnHitAction and the weapon hit, all at once; then
        /// comes the effects' Hit0, then the weapon's Hit0. Every shot reuses the same cached
        /// action instances. For example, shotsCount 2 gives two identical sub-sequences and two
        /// OnHitAction calls. A negative count throws OverflowException when the array is created.
        /// </summary>
        private SequenceInterval HitAction(int shotsCount)
        {
            AbstractIntervalAction[] intervalActions = new AbstractIntervalAction[shotsCount];
            for (int i = 0; i < shotsCount; i++)
            {
                // Putting FuncIntervalAction in the parallel group makes OnHitAction start
                // together with the hit animations. The duration it reports is the gryphon hit's
                // length, cast to int.
                intervalActions[i] = new SequenceInterval
                (
                    new ParallelInterval(_gryphonHit, _gryphonHitEffectsHit, new FuncIntervalAction(()=> OnHitAction?.Invoke((int)_gryphonHit.DurationInMilliseconds), true), _hitControlHit),
                    _gryphonHitEffectsHit0,
                    _hitControlHit0
                );
            }

            return new SequenceInterval(intervalActions);
        }

        /// <summary>
        /// Builds one bar animation per shot, played in order, each adding one damage step. The
        /// start value is read from the bar while the sequence is built, before any step runs, so
        /// every step offsets from the same base. For example, a bar at 10 with damage 4 and
        /// shotsCount 3 animates 10 to 14, 14 to 18, then 18 to 22. The bar must already hold its
        /// current value when ShotsAction is called.
        /// </summary>
        private SequenceInterval ProgressStarWay(int shotsCount, int damage)
        {
            AbstractIntervalAction[] intervalActions = new AbstractIntervalAction[shotsCount];
            for (int i = 0; i < shotsCount; i++)
            {
                // Every step for a character uses the same duration, that character's
                // ProgressBarDuration cast to int, whatever the shot count.
                intervalActions[i] = new ParallelInterval(
                    new AnimateProgressBarValueActionV3(_heroesProgressBar[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType],

                        _heroesProgressBar[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType].Numeric.Value + damage * i,
                        _heroesProgressBar[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType].Numeric.Value + damage * i + damage,
                        (int)_heroesProgressBarDurations[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType])
                );
            }

            return new SequenceInterval(intervalActions);
        }

        /// <summary>
        /// Default pose for the gryphon. SetMemorialMode sends the same event.
        /// </summary>
        protected override void MainCharacterDefaultState()
        {
            GryphonSpineRoot_Default();
        }

        protected override void MainCharacterIdleState()
        {
            GryphonSpineRoot_IdleRepeat();
        }
        
        /// <summary>
        /// Moves the walkthrough forward one page per call. Because the method is async void, its
        /// callers (the click handler and ShowWalkthroughNextStep) cannot await it, and an
        /// exception thrown after an await does not come back to them. The counter increases only
        /// after the case's awaited work is done.
        /// </summary>
        private async void ShowNextStep()
        {
            switch (_walkthroughStepNumber)
            {
                case 1:
                    Walkthrough_Page1();
                    break;
                // Step 2 blocks the next button while the stars animate, so no click can arrive
                // before the counter moves on to 3.
                case 2:
                    Walkthrough_Page2();
                    _nextBtn.Disabled = true;
                    await InitializeStars();
                    _nextBtn.Disabled = false;
                    break;
                case 3:
                    // Step 3 first detaches the click handler, so the next button stops advancing
                    // the walkthrough. It then keeps the spin button disabled while the earned
                    // spins fly into it and the bar is reset, and only after that shows page 3.
                    _nextBtn.Clicked -= ShowNextStep;
                    _spinButton.Disabled = true;
                    await ChargeSpinButton();
                    await ActiveMonsterState();
                    _spinButton.Disabled = false;
                    Walkthrough_Page3();
                    break;
            }

            // Also runs when no case matches, so calls through ShowWalkthroughNextStep keep
            // raising the counter past 3.
            _walkthroughStepNumber++;
        }

        /// <summary>
        /// Shows the earned-star display only when spins were earned. With ObtainedSpins at 0, the
        /// task completes at once and the container is left as it was.
        /// </summary>
        private async Task InitializeStars()
        {
            if (MonsterGameInfo.ObtainedSpins != 0)
            {
                // The rarity state is posted without waiting, then Show is awaited. The name is
                // the rarity followed by _stars, so a Rarity that prints as 3 posts '3_stars'
                // (States.N3Stars). A rarity outside 1 to 5 names none of the listed states.
                _starsStatesContainer.PostStateMachineEvent($"{MonsterGameInfo.Rarity}_stars");
                await _starsStatesContainer.PostStateMachineEventAsync(States.Show);
            }
        }

        /// <summary>
        /// Sets the active character's bar to empty, out of TotalHealth, but only when Health
        /// equals TotalHealth; otherwise the bar is left alone. It runs synchronously and returns a
        /// completed task so it fits the awaiting call sites.
        /// </summary>
        private Task ActiveMonsterState()
        {
            if(MonsterGameInfo.ActiveMonsterData.TotalHealth == MonsterGameInfo.ActiveMonsterData.Health)
                _heroesProgressBar[MonsterGameInfo.ActiveMonsterData.MonsterData.MonsterNameType].Numeric.SetValues(0f, 0f, MonsterGameInfo.ActiveMonsterData.TotalHealth);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the count in two stages. First comes the count without the earned spins, with the
        /// button in Dis. Once the FlyingToSpin animation has finished, InitializeSpinCount shows
        /// the full count, and then the Activation effect plays. For example, SpinCount 5 with
        /// ObtainedSpins 2 shows '3$' and then '5$', raising GameReadyForSpin at both stages.
        /// </summary>
        private async Task ChargeSpinButton()
        {
            UpdateSpinsState(MonsterGameInfo.SpinCount - MonsterGameInfo.ObtainedSpins);
            await _starsStatesContainer.PostStateMachineEventAsync(States.FlyingToSpin);
            InitializeSpinCount(MonsterGameInfo.SpinCount);
            SpinBtnFx_Activation();
        }

        /// <summary>
        /// A positive count puts the button in Spin and Up, writes the text and raises
        /// GameReadyForSpin. Zero or below only writes the text and sends Dis, with no event.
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
                // In this branch spinCount is never above 1, so the suffix is always '#'. For
                // example, 0 gives '0#'.
                _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
                SpinButton_Dis();
            }
        }

        /// <summary>
        /// Always shows the Dis look and raises GameReadyForSpin, whatever the count.
        /// ChargeSpinButton uses it for the count shown before the earned spins arrive.
        /// </summary>
        private void UpdateSpinsState(int spinCount)
        {
            SpinButton_Dis();
            _spinTxt.TextRenderer.Text = spinCount + (spinCount > 1 ? "$" : "#");
            GameReadyForSpin?.Invoke();
        }

        #region ExpectedFunctions

        /// <summary>
        /// Each wrapper sends one event to one node's state machine through SendEvent, using the
        /// States constant named in the method. Most of the methods above use PostStateMachineEvent
        /// or its async form instead.
        /// </summary>
        public void GatekeeperMode_Init() { _gatekeeperMode.StateMachine.SendEvent(States.Init); }
        public void GatekeeperMode_MemorialMode() { _gatekeeperMode.StateMachine.SendEvent(States.MemorialMode); }
        /// <summary>
        /// Here Collected is sent as an event. ShotsAction instead plays the Collected state's
        /// enter action, cached in _heroCollected.
        /// </summary>
        public void GatekeeperActive_NotCollected() { _gatekeeperActive.StateMachine.SendEvent(States.NotCollected); }
        public void GatekeeperActive_Collected() { _gatekeeperActive.StateMachine.SendEvent(States.Collected); }
        /// <summary>
        /// Skin switches for the five characters, reached through _heroesRevealed.
        /// </summary>
        public void Skin_Character1() { _skin.StateMachine.SendEvent(States.Character1); }
        public void Skin_Character2() { _skin.StateMachine.SendEvent(States.Character2); }
        public void Skin_Character3() { _skin.StateMachine.SendEvent(States.Character3); }
        public void Skin_Character4() { _skin.StateMachine.SendEvent(States.Character4); }
        public void Skin_Character5() { _skin.StateMachine.SendEvent(States.Character5); }
        /// <summary>
        /// On and Off wrappers for the 104 star nodes. The number in each method name matches its
        /// field and its scene id. Stars 1 to 21 sit in the first character's progress bar.
        /// </summary>
        public void Star1_Off() { _star_1.StateMachine.SendEvent(States.Off); }
        public void Star1_On() { _star_1.StateMachine.SendEvent(States.On); }
        public void Star2_Off() { _star_2.StateMachine.SendEvent(States.Off); }
        public void Star2_On() { _star_2.StateMachine.SendEvent(States.On); }
        public void Star3_Off() { _star_3.StateMachine.SendEvent(States.Off); }
        public void Star3_On() { _star_3.StateMachine.SendEvent(States.On); }
        public void Star4_Off() { _star_4.StateMachine.SendEvent(States.Off); }
        public void Star4_On() { _star_4.StateMachine.SendEvent(States.On); }
        public void Star5_Off() { _star_5.StateMachine.SendEvent(States.Off); }
        public void Star5_On() { _star_5.StateMachine.SendEvent(States.On); }
        public void Star6_Off() { _star_6.StateMachine.SendEvent(States.Off); }
        public void Star6_On() { _star_6.StateMachine.SendEvent(States.On); }
        public void Star7_Off() { _star_7.StateMachine.SendEvent(States.Off); }
        public void Star7_On() { _star_7.StateMachine.SendEvent(States.On); }
        public void Star8_Off() { _star_8.StateMachine.SendEvent(States.Off); }
        public void Star8_On() { _star_8.StateMachine.SendEvent(States.On); }
        public void Star9_Off() { _star_9.StateMachine.SendEvent(States.Off); }
        public void Star9_On() { _star_9.StateMachine.SendEvent(States.On); }
        public void Star10_Off() { _star_10.StateMachine.SendEvent(States.Off); }
        public void Star10_On() { _star_10.StateMachine.SendEvent(States.On); }
        public void Star11_Off() { _star_11.StateMachine.SendEvent(States.Off); }
        public void Star11_On() { _star_11.StateMachine.SendEvent(States.On); }
        public void Star12_Off() { _star_12.StateMachine.SendEvent(States.Off); }
        public void Star12_On() { _star_12.StateMachine.SendEvent(States.On); }
        public void Star13_Off() { _star_13.StateMachine.SendEvent(States.Off); }
        public void Star13_On() { _star_13.StateMachine.SendEvent(States.On); }
        public void Star14_Off() { _star_14.StateMachine.SendEvent(States.Off); }
        public void Star14_On() { _star_14.StateMachine.SendEvent(States.On); }
        public void Star15_Off() { _star_15.StateMachine.SendEvent(States.Off); }
        public void Star15_On() { _star_15.StateMachine.SendEvent(States.On); }
        public void Star16_Off() { _star_16.StateMachine.SendEvent(States.Off); }
        public void Star16_On() { _star_16.StateMachine.SendEvent(States.On); }
        public void Star17_Off() { _star_17.StateMachine.SendEvent(States.Off); }
        public void Star17_On() { _star_17.StateMachine.SendEvent(States.On); }
        public void Star18_Off() { _star_18.StateMachine.SendEvent(States.Off); }
        public void Star18_On() { _star_18.StateMachine.SendEvent(States.On); }
        public void Star19_Off() { _star_19.StateMachine.SendEvent(States.Off); }
        public void Star19_On() { _star_19.StateMachine.SendEvent(States.On); }
        public void Star20_Off() { _star_20.StateMachine.SendEvent(States.Off); }
        public void Star20_On() { _star_20.StateMachine.SendEvent(States.On); }
        public void Star21_Off() { _star_21.StateMachine.SendEvent(States.Off); }
        public void Star21_On() { _star_21.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// From star 22 on, the stars belong to the second character's progress bar.
        /// </summary>
        public void Star22_Off() { _star_22.StateMachine.SendEvent(States.Off); }
        public void Star22_On() { _star_22.StateMachine.SendEvent(States.On); }
        public void Star23_Off() { _star_23.StateMachine.SendEvent(States.Off); }
        public void Star23_On() { _star_23.StateMachine.SendEvent(States.On); }
        public void Star24_Off() { _star_24.StateMachine.SendEvent(States.Off); }
        public void Star24_On() { _star_24.StateMachine.SendEvent(States.On); }
        public void Star25_Off() { _star_25.StateMachine.SendEvent(States.Off); }
        public void Star25_On() { _star_25.StateMachine.SendEvent(States.On); }
        public void Star26_Off() { _star_26.StateMachine.SendEvent(States.Off); }
        public void Star26_On() { _star_26.StateMachine.SendEvent(States.On); }
        public void Star27_Off() { _star_27.StateMachine.SendEvent(States.Off); }
        public void Star27_On() { _star_27.StateMachine.SendEvent(States.On); }
        public void Star28_Off() { _star_28.StateMachine.SendEvent(States.Off); }
        public void Star28_On() { _star_28.StateMachine.SendEvent(States.On); }
        public void Star29_Off() { _star_29.StateMachine.SendEvent(States.Off); }
        public void Star29_On() { _star_29.StateMachine.SendEvent(States.On); }
        public void Star30_Off() { _star_30.StateMachine.SendEvent(States.Off); }
        public void Star30_On() { _star_30.StateMachine.SendEvent(States.On); }
        public void Star31_Off() { _star_31.StateMachine.SendEvent(States.Off); }
        public void Star31_On() { _star_31.StateMachine.SendEvent(States.On); }
        public void Star32_Off() { _star_32.StateMachine.SendEvent(States.Off); }
        public void Star32_On() { _star_32.StateMachine.SendEvent(States.On); }
        public void Star33_Off() { _star_33.StateMachine.SendEvent(States.Off); }
        public void Star33_On() { _star_33.StateMachine.SendEvent(States.On); }
        public void Star34_Off() { _star_34.StateMachine.SendEvent(States.Off); }
        public void Star34_On() { _star_34.StateMachine.SendEvent(States.On); }
        public void Star35_Off() { _star_35.StateMachine.SendEvent(States.Off); }
        public void Star35_On() { _star_35.StateMachine.SendEvent(States.On); }
        public void Star36_Off() { _star_36.StateMachine.SendEvent(States.Off); }
        public void Star36_On() { _star_36.StateMachine.SendEvent(States.On); }
        public void Star37_Off() { _star_37.StateMachine.SendEvent(States.Off); }
        public void Star37_On() { _star_37.StateMachine.SendEvent(States.On); }
        public void Star38_Off() { _star_38.StateMachine.SendEvent(States.Off); }
        public void Star38_On() { _star_38.StateMachine.SendEvent(States.On); }
        public void Star39_Off() { _star_39.StateMachine.SendEvent(States.Off); }
        public void Star39_On() { _star_39.StateMachine.SendEvent(States.On); }
        public void Star40_Off() { _star_40.StateMachine.SendEvent(States.Off); }
        public void Star40_On() { _star_40.StateMachine.SendEvent(States.On); }
        public void Star41_Off() { _star_41.StateMachine.SendEvent(States.Off); }
        public void Star41_On() { _star_41.StateMachine.SendEvent(States.On); }
        public void Star42_Off() { _star_42.StateMachine.SendEvent(States.Off); }
        public void Star42_On() { _star_42.StateMachine.SendEvent(States.On); }
        public void Star43_Off() { _star_43.StateMachine.SendEvent(States.Off); }
        public void Star43_On() { _star_43.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// From star 44 on, the stars belong to the third character's progress bar.
        /// </summary>
        public void Star44_Off() { _star_44.StateMachine.SendEvent(States.Off); }
        public void Star44_On() { _star_44.StateMachine.SendEvent(States.On); }
        public void Star45_Off() { _star_45.StateMachine.SendEvent(States.Off); }
        public void Star45_On() { _star_45.StateMachine.SendEvent(States.On); }
        public void Star46_Off() { _star_46.StateMachine.SendEvent(States.Off); }
        public void Star46_On() { _star_46.StateMachine.SendEvent(States.On); }
        public void Star47_Off() { _star_47.StateMachine.SendEvent(States.Off); }
        public void Star47_On() { _star_47.StateMachine.SendEvent(States.On); }
        public void Star48_Off() { _star_48.StateMachine.SendEvent(States.Off); }
        public void Star48_On() { _star_48.StateMachine.SendEvent(States.On); }
        public void Star49_Off() { _star_49.StateMachine.SendEvent(States.Off); }
        public void Star49_On() { _star_49.StateMachine.SendEvent(States.On); }
        public void Star50_Off() { _star_50.StateMachine.SendEvent(States.Off); }
        public void Star50_On() { _star_50.StateMachine.SendEvent(States.On); }
        public void Star51_Off() { _star_51.StateMachine.SendEvent(States.Off); }
        public void Star51_On() { _star_51.StateMachine.SendEvent(States.On); }
        public void Star52_Off() { _star_52.StateMachine.SendEvent(States.Off); }
        public void Star52_On() { _star_52.StateMachine.SendEvent(States.On); }
        public void Star53_Off() { _star_53.StateMachine.SendEvent(States.Off); }
        public void Star53_On() { _star_53.StateMachine.SendEvent(States.On); }
        public void Star54_Off() { _star_54.StateMachine.SendEvent(States.Off); }
        public void Star54_On() { _star_54.StateMachine.SendEvent(States.On); }
        public void Star55_Off() { _star_55.StateMachine.SendEvent(States.Off); }
        public void Star55_On() { _star_55.StateMachine.SendEvent(States.On); }
        public void Star56_Off() { _star_56.StateMachine.SendEvent(States.Off); }
        public void Star56_On() { _star_56.StateMachine.SendEvent(States.On); }
        public void Star57_Off() { _star_57.StateMachine.SendEvent(States.Off); }
        public void Star57_On() { _star_57.StateMachine.SendEvent(States.On); }
        public void Star58_Off() { _star_58.StateMachine.SendEvent(States.Off); }
        public void Star58_On() { _star_58.StateMachine.SendEvent(States.On); }
        public void Star59_Off() { _star_59.StateMachine.SendEvent(States.Off); }
        public void Star59_On() { _star_59.StateMachine.SendEvent(States.On); }
        public void Star60_Off() { _star_60.StateMachine.SendEvent(States.Off); }
        public void Star60_On() { _star_60.StateMachine.SendEvent(States.On); }
        public void Star61_Off() { _star_61.StateMachine.SendEvent(States.Off); }
        public void Star61_On() { _star_61.StateMachine.SendEvent(States.On); }
        public void Star62_Off() { _star_62.StateMachine.SendEvent(States.Off); }
        public void Star62_On() { _star_62.StateMachine.SendEvent(States.On); }
        public void Star63_Off() { _star_63.StateMachine.SendEvent(States.Off); }
        public void Star63_On() { _star_63.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// From star 64 on, the stars belong to the fourth character's progress bar.
        /// </summary>
        public void Star64_Off() { _star_64.StateMachine.SendEvent(States.Off); }
        public void Star64_On() { _star_64.StateMachine.SendEvent(States.On); }
        public void Star65_Off() { _star_65.StateMachine.SendEvent(States.Off); }
        public void Star65_On() { _star_65.StateMachine.SendEvent(States.On); }
        public void Star66_Off() { _star_66.StateMachine.SendEvent(States.Off); }
        public void Star66_On() { _star_66.StateMachine.SendEvent(States.On); }
        public void Star67_Off() { _star_67.StateMachine.SendEvent(States.Off); }
        public void Star67_On() { _star_67.StateMachine.SendEvent(States.On); }
        public void Star68_Off() { _star_68.StateMachine.SendEvent(States.Off); }
        public void Star68_On() { _star_68.StateMachine.SendEvent(States.On); }
        public void Star69_Off() { _star_69.StateMachine.SendEvent(States.Off); }
        public void Star69_On() { _star_69.StateMachine.SendEvent(States.On); }
        public void Star70_Off() { _star_70.StateMachine.SendEvent(States.Off); }
        public void Star70_On() { _star_70.StateMachine.SendEvent(States.On); }
        public void Star71_Off() { _star_71.StateMachine.SendEvent(States.Off); }
        public void Star71_On() { _star_71.StateMachine.SendEvent(States.On); }
        public void Star72_Off() { _star_72.StateMachine.SendEvent(States.Off); }
        public void Star72_On() { _star_72.StateMachine.SendEvent(States.On); }
        public void Star73_Off() { _star_73.StateMachine.SendEvent(States.Off); }
        public void Star73_On() { _star_73.StateMachine.SendEvent(States.On); }
        public void Star74_Off() { _star_74.StateMachine.SendEvent(States.Off); }
        public void Star74_On() { _star_74.StateMachine.SendEvent(States.On); }
        public void Star75_Off() { _star_75.StateMachine.SendEvent(States.Off); }
        public void Star75_On() { _star_75.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// Star 77 is listed before star 76 here and in InitializeComponents, but each wrapper
        /// still targets its own field.
        /// </summary>
        public void Star77_Off() { _star_77.StateMachine.SendEvent(States.Off); }
        public void Star77_On() { _star_77.StateMachine.SendEvent(States.On); }
        public void Star76_Off() { _star_76.StateMachine.SendEvent(States.Off); }
        public void Star76_On() { _star_76.StateMachine.SendEvent(States.On); }
        public void Star78_Off() { _star_78.StateMachine.SendEvent(States.Off); }
        public void Star78_On() { _star_78.StateMachine.SendEvent(States.On); }
        public void Star79_Off() { _star_79.StateMachine.SendEvent(States.Off); }
        public void Star79_On() { _star_79.StateMachine.SendEvent(States.On); }
        public void Star80_Off() { _star_80.StateMachine.SendEvent(States.Off); }
        public void Star80_On() { _star_80.StateMachine.SendEvent(States.On); }
        public void Star81_Off() { _star_81.StateMachine.SendEvent(States.Off); }
        public void Star81_On() { _star_81.StateMachine.SendEvent(States.On); }
        public void Star82_Off() { _star_82.StateMachine.SendEvent(States.Off); }
        public void Star82_On() { _star_82.StateMachine.SendEvent(States.On); }
        public void Star83_Off() { _star_83.StateMachine.SendEvent(States.Off); }
        public void Star83_On() { _star_83.StateMachine.SendEvent(States.On); }
        public void Star84_Off() { _star_84.StateMachine.SendEvent(States.Off); }
        public void Star84_On() { _star_84.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// From star 85 to star 104, the stars belong to the fifth character's progress bar.
        /// </summary>
        public void Star85_Off() { _star_85.StateMachine.SendEvent(States.Off); }
        public void Star85_On() { _star_85.StateMachine.SendEvent(States.On); }
        public void Star86_Off() { _star_86.StateMachine.SendEvent(States.Off); }
        public void Star86_On() { _star_86.StateMachine.SendEvent(States.On); }
        public void Star87_Off() { _star_87.StateMachine.SendEvent(States.Off); }
        public void Star87_On() { _star_87.StateMachine.SendEvent(States.On); }
        public void Star88_Off() { _star_88.StateMachine.SendEvent(States.Off); }
        public void Star88_On() { _star_88.StateMachine.SendEvent(States.On); }
        public void Star89_Off() { _star_89.StateMachine.SendEvent(States.Off); }
        public void Star89_On() { _star_89.StateMachine.SendEvent(States.On); }
        public void Star90_Off() { _star_90.StateMachine.SendEvent(States.Off); }
        public void Star90_On() { _star_90.StateMachine.SendEvent(States.On); }
        public void Star91_Off() { _star_91.StateMachine.SendEvent(States.Off); }
        public void Star91_On() { _star_91.StateMachine.SendEvent(States.On); }
        public void Star92_Off() { _star_92.StateMachine.SendEvent(States.Off); }
        public void Star92_On() { _star_92.StateMachine.SendEvent(States.On); }
        public void Star93_Off() { _star_93.StateMachine.SendEvent(States.Off); }
        public void Star93_On() { _star_93.StateMachine.SendEvent(States.On); }
        public void Star94_Off() { _star_94.StateMachine.SendEvent(States.Off); }
        public void Star94_On() { _star_94.StateMachine.SendEvent(States.On); }
        public void Star95_Off() { _star_95.StateMachine.SendEvent(States.Off); }
        public void Star95_On() { _star_95.StateMachine.SendEvent(States.On); }
        public void Star96_Off() { _star_96.StateMachine.SendEvent(States.Off); }
        public void Star96_On() { _star_96.StateMachine.SendEvent(States.On); }
        public void Star97_Off() { _star_97.StateMachine.SendEvent(States.Off); }
        public void Star97_On() { _star_97.StateMachine.SendEvent(States.On); }
        public void Star98_Off() { _star_98.StateMachine.SendEvent(States.Off); }
        public void Star98_On() { _star_98.StateMachine.SendEvent(States.On); }
        public void Star99_Off() { _star_99.StateMachine.SendEvent(States.Off); }
        public void Star99_On() { _star_99.StateMachine.SendEvent(States.On); }
        public void Star100_Off() { _star_100.StateMachine.SendEvent(States.Off); }
        public void Star100_On() { _star_100.StateMachine.SendEvent(States.On); }
        public void Star101_Off() { _star_101.StateMachine.SendEvent(States.Off); }
        public void Star101_On() { _star_101.StateMachine.SendEvent(States.On); }
        public void Star102_Off() { _star_102.StateMachine.SendEvent(States.Off); }
        public void Star102_On() { _star_102.StateMachine.SendEvent(States.On); }
        public void Star103_Off() { _star_103.StateMachine.SendEvent(States.Off); }
        public void Star103_On() { _star_103.StateMachine.SendEvent(States.On); }
        public void Star104_Off() { _star_104.StateMachine.SendEvent(States.Off); }
        public void Star104_On() { _star_104.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// Init and MemorialMode pairs for the back and front memorial content, the gryphon mode,
        /// the wheel container and the avatars. SetMemorialMode does not send these; it switches
        /// only _mode and the gryphon.
        /// </summary>
        public void MemorialModeContentB_Init() { _memorialModeContentB.StateMachine.SendEvent(States.Init); }
        public void MemorialModeContentB_MemorialMode() { _memorialModeContentB.StateMachine.SendEvent(States.MemorialMode); }
        public void GryphonMode_Init() { _gryphonMode.StateMachine.SendEvent(States.Init); }
        public void GryphonMode_MemorialMode() { _gryphonMode.StateMachine.SendEvent(States.MemorialMode); }
        /// <summary>
        /// Direct events to the gryphon's spine states. Charge, Hit and HitOuter are sent as events
        /// here, while ShotsAction plays the enter actions of the same states inside a sequence.
        /// </summary>
        public void GryphonSpineRoot_Default() { _gryphonSpineRoot.StateMachine.SendEvent(States.Default); }
        public void GryphonSpineRoot_Charge() { _gryphonSpineRoot.StateMachine.SendEvent(States.Charge); }
        public void GryphonSpineRoot_Hit() { _gryphonSpineRoot.StateMachine.SendEvent(States.Hit); }
        public void GryphonSpineRoot_Hit0() { _gryphonSpineRoot.StateMachine.SendEvent(States.Hit0); }
        public void GryphonSpineRoot_HitOuter() { _gryphonSpineRoot.StateMachine.SendEvent(States.HitOuter); }
        public void GryphonSpineRoot_Idle() { _gryphonSpineRoot.StateMachine.SendEvent(States.Idle); }
        public void GryphonSpineRoot_IdleRepeat() { _gryphonSpineRoot.StateMachine.SendEvent(States.IdleRepeat); }
        public void GryphonHitEffects_Hit0() { _gryphonHitEffects.StateMachine.SendEvent(States.Hit0); }
        public void GryphonHitEffects_Hit() { _gryphonHitEffects.StateMachine.SendEvent(States.Hit); }
        public void MemorialModeContentF_Init() { _memorialModeContentF.StateMachine.SendEvent(States.Init); }
        public void MemorialModeContentF_MemorialMode() { _memorialModeContentF.StateMachine.SendEvent(States.MemorialMode); }
        public void WheelContainer_Init() { _wheelContainer.StateMachine.SendEvent(States.Init); }
        public void WheelContainer_MemorialMode() { _wheelContainer.StateMachine.SendEvent(States.MemorialMode); }
        /// <summary>
        /// WheelStartSpinningFx and WheelStopSpinningFx send Spin and StopSpin.
        /// </summary>
        public void WheelSpinningFx_Hide() { _wheelSpinningFx.StateMachine.SendEvent(States.Hide); }
        public void WheelSpinningFx_Spin() { _wheelSpinningFx.StateMachine.SendEvent(States.Spin); }
        public void WheelSpinningFx_StopSpin() { _wheelSpinningFx.StateMachine.SendEvent(States.StopSpin); }
        public void WheelButton_Spin() { _wheelButton.StateMachine.SendEvent(States.Spin); }
        public void WheelButton_Stop() { _wheelButton.StateMachine.SendEvent(States.Stop); }
        /// <summary>
        /// The visual Up and Dis states of the spin button, used by EnableSpinButton,
        /// InitializeSpinCount and UpdateSpinsState. They do not change its Disabled flag.
        /// </summary>
        public void SpinButton_Up() { _spinButton.StateMachine.SendEvent(States.Up); }
        public void SpinButton_Dis() { _spinButton.StateMachine.SendEvent(States.Dis); }
        public void SpinBtnState_NoSpin() { _spinBtnState.StateMachine.SendEvent(States.NoSpin); }
        /// <summary>
        /// RefreshSpinButton and InitializeSpinCount set the Spin look of the button body.
        /// </summary>
        public void SpinBtnState_Spin() { _spinBtnState.StateMachine.SendEvent(States.Spin); }
        public void SpinBtnFx_Regular() { _spinBtnFx.StateMachine.SendEvent(States.Regular); }
        public void SpinBtnFx_Regular0() { _spinBtnFx.StateMachine.SendEvent(States.Regular0); }
        /// <summary>
        /// ChargeSpinButton sends Activation last, after the count is updated.
        /// </summary>
        public void SpinBtnFx_Activation() { _spinBtnFx.StateMachine.SendEvent(States.Activation); }
        /// <summary>
        /// EnableStopButton sets the stop button's Visible and Hidden flags. These wrappers change
        /// only its state machine.
        /// </summary>
        public void StopButton_Up() { _stopButton.StateMachine.SendEvent(States.Up); }
        public void StopButton_Dis() { _stopButton.StateMachine.SendEvent(States.Dis); }
        public void PromoRibbon_Off() { _promoRibbon.StateMachine.SendEvent(States.Off); }
        /// <summary>
        /// InitializePromotionMode sends On when the multiplier is above 1.
        /// </summary>
        public void PromoRibbon_On() { _promoRibbon.StateMachine.SendEvent(States.On); }
        public void GryphonWeapon_Default() { _gryphonWeapon.StateMachine.SendEvent(States.Default); }
        public void GryphonWeapon_Charge() { _gryphonWeapon.StateMachine.SendEvent(States.Charge); }
        public void GryphonWeapon_Hit() { _gryphonWeapon.StateMachine.SendEvent(States.Hit); }
        public void GryphonWeapon_Hit0() { _gryphonWeapon.StateMachine.SendEvent(States.Hit0); }
        public void ChargeType_Earth() { _chargeType.StateMachine.SendEvent(States.Earth); }
        public void ChargeType_Air() { _chargeType.StateMachine.SendEvent(States.Air); }
        public void ChargeType_Fire() { _chargeType.StateMachine.SendEvent(States.Fire); }
        public void ChargeType_Water() { _chargeType.StateMachine.SendEvent(States.Water); }
        public void ShotSound_Default() { _shotSound.StateMachine.SendEvent(States.Default); }
        public void ShotSound_Play() { _shotSound.StateMachine.SendEvent(States.Play); }
        /// <summary>
        /// EnableBgSound picks between these two.
        /// </summary>
        public void SoundBg_On() { _soundBg.StateMachine.SendEvent(States.On); }
        public void SoundBg_Off() { _soundBg.StateMachine.SendEvent(States.Off); }
        public void Avatars_Init() { _avatars.StateMachine.SendEvent(States.Init); }
        public void Avatars_MemorialMode() { _avatars.StateMachine.SendEvent(States.MemorialMode); }
        /// <summary>
        /// Wrappers for each avatar, from the fifth down to the first: Closed, Completed and Active
        /// for the avatar, Regular or TwoPrice for the reward layout, and the text colours. The
        /// StatusStates hooks in OnInitialize post Completed, Active and White asynchronously
        /// rather than through these.
        /// </summary>
        public void CharacterAvatar5_Closed() { _characterAvatar5.StateMachine.SendEvent(States.Closed); }
        public void CharacterAvatar5_Completed() { _characterAvatar5.StateMachine.SendEvent(States.Completed); }
        public void CharacterAvatar5_Active() { _characterAvatar5.StateMachine.SendEvent(States.Active); }
        public void CharacterAvatar5rewardTxtStates_Regular() { _characterAvatar5rewardTxtStates.StateMachine.SendEvent(States.Regular); }
        public void CharacterAvatar5rewardTxtStates_TwoPrice() { _characterAvatar5rewardTxtStates.StateMachine.SendEvent(States.TwoPrice); }
        /// <summary>
        /// TextColorN acts on the same node that SetAvatarLockedState and SetInitialPriceText post
        /// White and Violet to. rewardTxtColor is a separate node with its own Default, White and
        /// Violet states.
        /// </summary>
        public void TextColor5_Violet() { _textColor5.StateMachine.SendEvent(States.Violet); }
        public void TextColor5_Yellow() { _textColor5.StateMachine.SendEvent(States.Yellow); }
        public void TextColor5_White() { _textColor5.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar5rewardTxtColor_Default() { _characterAvatar5rewardTxtColor.StateMachine.SendEvent(States.Default); }
        public void CharacterAvatar5rewardTxtColor_White() { _characterAvatar5rewardTxtColor.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar5rewardTxtColor_Violet() { _characterAvatar5rewardTxtColor.StateMachine.SendEvent(States.Violet); }
        public void CharacterAvatar4_Closed() { _characterAvatar4.StateMachine.SendEvent(States.Closed); }
        public void CharacterAvatar4_Completed() { _characterAvatar4.StateMachine.SendEvent(States.Completed); }
        public void CharacterAvatar4_Active() { _characterAvatar4.StateMachine.SendEvent(States.Active); }
        public void CharacterAvatar4rewardTxtStates_Regular() { _characterAvatar4rewardTxtStates.StateMachine.SendEvent(States.Regular); }
        public void CharacterAvatar4rewardTxtStates_TwoPrice() { _characterAvatar4rewardTxtStates.StateMachine.SendEvent(States.TwoPrice); }
        public void TextColor4_Violet() { _textColor4.StateMachine.SendEvent(States.Violet); }
        public void TextColor4_Yellow() { _textColor4.StateMachine.SendEvent(States.Yellow); }
        public void TextColor4_White() { _textColor4.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar4rewardTxtColor_Default() { _characterAvatar4rewardTxtColor.StateMachine.SendEvent(States.Default); }
        public void CharacterAvatar4rewardTxtColor_White() { _characterAvatar4rewardTxtColor.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar4rewardTxtColor_Violet() { _characterAvatar4rewardTxtColor.StateMachine.SendEvent(States.Violet); }
        public void CharacterAvatar3_Closed() { _characterAvatar3.StateMachine.SendEvent(States.Closed); }
        public void CharacterAvatar3_Completed() { _characterAvatar3.StateMachine.SendEvent(States.Completed); }
        public void CharacterAvatar3_Active() { _characterAvatar3.StateMachine.SendEvent(States.Active); }
        public void CharacterAvatar3rewardTxtStates_Regular() { _characterAvatar3rewardTxtStates.StateMachine.SendEvent(States.Regular); }
        public void CharacterAvatar3rewardTxtStates_TwoPrice() { _characterAvatar3rewardTxtStates.StateMachine.SendEvent(States.TwoPrice); }
        public void TextColor3_Violet() { _textColor3.StateMachine.SendEvent(States.Violet); }
        public void TextColor3_Yellow() { _textColor3.StateMachine.SendEvent(States.Yellow); }
        public void TextColor3_White() { _textColor3.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar3rewardTxtColor_Default() { _characterAvatar3rewardTxtColor.StateMachine.SendEvent(States.Default); }
        public void CharacterAvatar3rewardTxtColor_White() { _characterAvatar3rewardTxtColor.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar3rewardTxtColor_Violet() { _characterAvatar3rewardTxtColor.StateMachine.SendEvent(States.Violet); }
        public void CharacterAvatar2_Closed() { _characterAvatar2.StateMachine.SendEvent(States.Closed); }
        public void CharacterAvatar2_Completed() { _characterAvatar2.StateMachine.SendEvent(States.Completed); }
        public void CharacterAvatar2_Active() { _characterAvatar2.StateMachine.SendEvent(States.Active); }
        public void CharacterAvatar2rewardTxtStates_Regular() { _characterAvatar2rewardTxtStates.StateMachine.SendEvent(States.Regular); }
        public void CharacterAvatar2rewardTxtStates_TwoPrice() { _characterAvatar2rewardTxtStates.StateMachine.SendEvent(States.TwoPrice); }
        public void TextColor2_Violet() { _textColor2.StateMachine.SendEvent(States.Violet); }
        public void TextColor2_Yellow() { _textColor2.StateMachine.SendEvent(States.Yellow); }
        public void TextColor2_White() { _textColor2.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar2rewardTxtColor_Default() { _characterAvatar2rewardTxtColor.StateMachine.SendEvent(States.Default); }
        public void CharacterAvatar2rewardTxtColor_White() { _characterAvatar2rewardTxtColor.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar2rewardTxtColor_Violet() { _characterAvatar2rewardTxtColor.StateMachine.SendEvent(States.Violet); }
        public void CharacterAvatar1_Closed() { _characterAvatar1.StateMachine.SendEvent(States.Closed); }
        public void CharacterAvatar1_Completed() { _characterAvatar1.StateMachine.SendEvent(States.Completed); }
        public void CharacterAvatar1_Active() { _characterAvatar1.StateMachine.SendEvent(States.Active); }
        public void CharacterAvatar1rewardTxtStates_Regular() { _characterAvatar1rewardTxtStates.StateMachine.SendEvent(States.Regular); }
        public void CharacterAvatar1rewardTxtStates_TwoPrice() { _characterAvatar1rewardTxtStates.StateMachine.SendEvent(States.TwoPrice); }
        public void TextColor1_Violet() { _textColor1.StateMachine.SendEvent(States.Violet); }
        public void TextColor1_Yellow() { _textColor1.StateMachine.SendEvent(States.Yellow); }
        public void TextColor1_White() { _textColor1.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar1rewardTxtColor_Default() { _characterAvatar1rewardTxtColor.StateMachine.SendEvent(States.Default); }
        public void CharacterAvatar1rewardTxtColor_White() { _characterAvatar1rewardTxtColor.StateMachine.SendEvent(States.White); }
        public void CharacterAvatar1rewardTxtColor_Violet() { _characterAvatar1rewardTxtColor.StateMachine.SendEvent(States.Violet); }
        /// <summary>
        /// Default and Dis for the foreground gryphon UI that holds the walkthrough and the star
        /// container.
        /// </summary>
        public void GryphonUI_Default() { _gryphonUI.StateMachine.SendEvent(States.Default); }
        public void GryphonUI_Dis() { _gryphonUI.StateMachine.SendEvent(States.Dis); }
        /// <summary>
        /// StartWalkthrough sends Default, and steps 1 to 3 of ShowNextStep send Page1 to Page3.
        /// </summary>
        public void Walkthrough_Default() { _walkthrough.StateMachine.SendEvent(States.Default); }
        public void Walkthrough_Page1() { _walkthrough.StateMachine.SendEvent(States.Page1); }
        public void Walkthrough_Page2() { _walkthrough.StateMachine.SendEvent(States.Page2); }
        public void Walkthrough_Page3() { _walkthrough.StateMachine.SendEvent(States.Page3); }
        public void NextBtn_Up() { _nextBtn.StateMachine.SendEvent(States.Up); }
        /// <summary>
        /// These mirror the events that InitializeStars and ChargeSpinButton post. The NStars
        /// wrappers send the same names that InitializeStars builds from the rarity.
        /// </summary>
        public void StarsStatesContainer_Hide() { _starsStatesContainer.StateMachine.SendEvent(States.Hide); }
        public void StarsStatesContainer_1Stars() { _starsStatesContainer.StateMachine.SendEvent(States.N1Stars); }
        public void StarsStatesContainer_2Stars() { _starsStatesContainer.StateMachine.SendEvent(States.N2Stars); }
        public void StarsStatesContainer_3Stars() { _starsStatesContainer.StateMachine.SendEvent(States.N3Stars); }
        public void StarsStatesContainer_4Stars() { _starsStatesContainer.StateMachine.SendEvent(States.N4Stars); }
        public void StarsStatesContainer_5Stars() { _starsStatesContainer.StateMachine.SendEvent(States.N5Stars); }
        public void StarsStatesContainer_Show() { _starsStatesContainer.StateMachine.SendEvent(States.Show); }
        public void StarsStatesContainer_FlyingToSpin() { _starsStatesContainer.StateMachine.SendEvent(States.FlyingToSpin); }
        /// <summary>
        /// The five sparkle nodes found inside the star container.
        /// </summary>
        public void Sparkle1_Off() { _sparkle1.StateMachine.SendEvent(States.Off); }
        public void Sparkle1_On() { _sparkle1.StateMachine.SendEvent(States.On); }
        public void Sparkle2_Off() { _sparkle2.StateMachine.SendEvent(States.Off); }
        public void Sparkle2_On() { _sparkle2.StateMachine.SendEvent(States.On); }
        public void Sparkle3_Off() { _sparkle3.StateMachine.SendEvent(States.Off); }
        public void Sparkle3_On() { _sparkle3.StateMachine.SendEvent(States.On); }
        public void Sparkle4_Off() { _sparkle4.StateMachine.SendEvent(States.Off); }
        public void Sparkle4_On() { _sparkle4.StateMachine.SendEvent(States.On); }
        public void Sparkle5_Off() { _sparkle5.StateMachine.SendEvent(States.Off); }
        public void Sparkle5_On() { _sparkle5.StateMachine.SendEvent(States.On); }
        /// <summary>
        /// InitializeComponents finds the mode node at the scene root, and SetMemorialMode sends it
        /// MemorialMode.
        /// </summary>
        public void Mode_Default() { _mode.StateMachine.SendEvent(States.Default); }
        public void Mode_Init() { _mode.StateMachine.SendEvent(States.Init); }
        public void Mode_MemorialMode() { _mode.StateMachine.SendEvent(States.MemorialMode); }

        #endregion

        /// <summary>
        /// Finds every node by id, each lookup starting from a node found earlier, so a parent must
        /// be assigned before its children. Ids that repeat across the five characters
        /// (rewardTxtStates, rewardTxtColor, rewardOldTxt, rewardTxt and progressBar) are each
        /// searched under that character's own node. base.InitializeComponents runs last, after
        /// every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            // The three layout containers found at the scene root are where the remaining lookups
            // start.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _avatarsScaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("avatarsScaleContainer");
            _scaleContainerForeground = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainerForeground");
            _mode = _sceneObject.FindById<ControlNode>("mode");
            _fakeBtn = _scaleContainer.FindById<WidgetNode>("fakeBtn");
            _gatekeeperMode = _scaleContainer.FindById<ControlNode>("gatekeeperMode");
            _memorialModeContentB = _scaleContainer.FindById<ControlNode>("memorialModeContentB");
            _gryphonMode = _scaleContainer.FindById<ControlNode>("gryphonMode");
            _gryphonHitEffects = _scaleContainer.FindById<ControlNode>("gryphonHitEffects");
            _memorialModeContentF = _scaleContainer.FindById<ControlNode>("memorialModeContentF");
            _wheelContainer = _scaleContainer.FindById<ControlNode>("wheelContainer");
            _gryphonWeapon = _scaleContainer.FindById<ControlNode>("gryphonWeapon");
            _soundBg = _scaleContainer.FindById<ControlNode>("soundBg");
            _avatars = _avatarsScaleContainer.FindById<ControlNode>("avatars");
            _gryphonUI = _scaleContainerForeground.FindById<ControlNode>("gryphonUI");
            // These lookups depend on _gatekeeperMode, _gryphonMode and _wheelContainer, which are
            // assigned above.
            _gatekeeperActive = _gatekeeperMode.FindById<ControlNode>("gatekeeperActive");
            _gryphonSpineRoot = _gryphonMode.FindById<ControlNode>("gryphonSpineRoot");
            _wheelHolder = _wheelContainer.FindById<ContainerNode>("wheelHolder");
            _wheelSpinningFx = _wheelContainer.FindById<ControlNode>("wheelSpinningFx");
            _wheelButton = _wheelContainer.FindById<ControlNode>("wheelButton");
            _promoRibbon = _wheelContainer.FindById<ControlNode>("promoRibbon");
            _chargeType = _gryphonWeapon.FindById<ControlNode>("chargeType");
            _shotSound = _gryphonWeapon.FindById<ControlNode>("shotSound");
            _characterAvatar5 = _avatars.FindById<ControlNode>("characterAvatar5");
            _characterAvatar4 = _avatars.FindById<ControlNode>("characterAvatar4");
            _characterAvatar3 = _avatars.FindById<ControlNode>("characterAvatar3");
            _characterAvatar2 = _avatars.FindById<ControlNode>("characterAvatar2");
            _characterAvatar1 = _avatars.FindById<ControlNode>("characterAvatar1");
            _walkthrough = _gryphonUI.FindById<ControlNode>("walkthrough");
            _starsStatesContainer = _gryphonUI.FindById<ControlNode>("starsStatesContainer");
            _skin = _gatekeeperActive.FindById<ControlNode>("skin");
            _spinButton = _wheelButton.FindById<ButtonNode>("spinButton");
            _stopButton = _wheelButton.FindById<ButtonNode>("stopButton");
            _promoMultiplierTxt = _promoRibbon.FindById<BitmapTextNode>("promoMultiplierTxt");
            _nameTxt = _walkthrough.FindById<BitmapTextNode>("nameTxt");
            _nextBtn = _walkthrough.FindById<ButtonNode>("nextBtn");
            _sparkle1 = _starsStatesContainer.FindById<ControlNode>("sparkle1");
            _sparkle2 = _starsStatesContainer.FindById<ControlNode>("sparkle2");
            _sparkle3 = _starsStatesContainer.FindById<ControlNode>("sparkle3");
            _sparkle4 = _starsStatesContainer.FindById<ControlNode>("sparkle4");
            _sparkle5 = _starsStatesContainer.FindById<ControlNode>("sparkle5");
            // The same id is looked up under each avatar, and the field name records which avatar
            // it came from.
            _characterAvatar5rewardTxtStates = _characterAvatar5.FindById<ControlNode>("rewardTxtStates");
            _characterAvatar4rewardTxtStates = _characterAvatar4.FindById<ControlNode>("rewardTxtStates");
            _characterAvatar3rewardTxtStates = _characterAvatar3.FindById<ControlNode>("rewardTxtStates");
            _characterAvatar2rewardTxtStates = _characterAvatar2.FindById<ControlNode>("rewardTxtStates");
            _characterAvatar1rewardTxtStates = _characterAvatar1.FindById<ControlNode>("rewardTxtStates");
            _characterAvatar5rewardTxtColor = _characterAvatar5.FindById<ControlNode>("rewardTxtColor");
            _characterAvatar4rewardTxtColor = _characterAvatar4.FindById<ControlNode>("rewardTxtColor");
            _characterAvatar3rewardTxtColor = _characterAvatar3.FindById<ControlNode>("rewardTxtColor");
            _characterAvatar2rewardTxtColor = _characterAvatar2.FindById<ControlNode>("rewardTxtColor");
            _characterAvatar1rewardTxtColor = _characterAvatar1.FindById<ControlNode>("rewardTxtColor");
            _pbCharacter1 = _skin.FindById<RenderStatesNode>("pbCharacter1");
            _pbCharacter2 = _skin.FindById<ContainerNode>("pbCharacter2");
            _pbCharacter3 = _skin.FindById<ContainerNode>("pbCharacter3");
            _pbCharacter4 = _skin.FindById<ContainerNode>("pbCharacter4");
            _pbCharacter5 = _skin.FindById<ContainerNode>("pbCharacter5");
            _spinBtnState = _spinButton.FindById<ControlNode>("spinBtnState");
            _spinBtnFx = _spinButton.FindById<ControlNode>("spinBtnFx");
            // Each textColor node is found inside its own avatar's rewardTxtStates, so those
            // fields must be assigned first.
            _textColor5 = _characterAvatar5rewardTxtStates.FindById<ControlNode>("textColor5");
            _textColor4 = _characterAvatar4rewardTxtStates.FindById<ControlNode>("textColor4");
            _textColor3 = _characterAvatar3rewardTxtStates.FindById<ControlNode>("textColor3");
            _textColor2 = _characterAvatar2rewardTxtStates.FindById<ControlNode>("textColor2");
            _textColor1 = _characterAvatar1rewardTxtStates.FindById<ControlNode>("textColor1");
            _characterAvatar5rewardTxtStatesrewardOldTxt = _characterAvatar5rewardTxtStates.FindById<BitmapTextNode>("rewardOldTxt");
            _characterAvatar4rewardTxtStatesrewardOldTxt = _characterAvatar4rewardTxtStates.FindById<BitmapTextNode>("rewardOldTxt");
            _characterAvatar3rewardTxtStatesrewardOldTxt = _characterAvatar3rewardTxtStates.FindById<BitmapTextNode>("rewardOldTxt");
            _characterAvatar2rewardTxtStatesrewardOldTxt = _characterAvatar2rewardTxtStates.FindById<BitmapTextNode>("rewardOldTxt");
            _characterAvatar1rewardTxtStatesrewardOldTxt = _characterAvatar1rewardTxtStates.FindById<BitmapTextNode>("rewardOldTxt");
            _spinTxt = _spinBtnState.FindById<BitmapTextNode>("spinTxt");
            // The same progressBar id sits under each pbCharacter node. The index here must match
            // the order used for _heroesProgressBar.
            _pbCharacter1progressBar = _pbCharacter1.FindById<ProgressBarNode>("progressBar");
            _pbCharacter2progressBar = _pbCharacter2.FindById<ProgressBarNode>("progressBar");
            _pbCharacter3progressBar = _pbCharacter3.FindById<ProgressBarNode>("progressBar");
            _pbCharacter4progressBar = _pbCharacter4.FindById<ProgressBarNode>("progressBar");
            _pbCharacter5progressBar = _pbCharacter5.FindById<ProgressBarNode>("progressBar");
            _textColor5rewardTxt = _textColor5.FindById<BitmapTextNode>("rewardTxt");
            _textColor4rewardTxt = _textColor4.FindById<BitmapTextNode>("rewardTxt");
            _textColor3rewardTxt = _textColor3.FindById<BitmapTextNode>("rewardTxt");
            _textColor2rewardTxt = _textColor2.FindById<BitmapTextNode>("rewardTxt");
            _textColor1rewardTxt = _textColor1.FindById<BitmapTextNode>("rewardTxt");
            // Stars 1 to 21 are searched inside the first character's progress bar.
            _star_1 = _pbCharacter1progressBar.FindById<ControlNode>("star_1");
            _star_2 = _pbCharacter1progressBar.FindById<ControlNode>("star_2");
            _star_3 = _pbCharacter1progressBar.FindById<ControlNode>("star_3");
            _star_4 = _pbCharacter1progressBar.FindById<ControlNode>("star_4");
            _star_5 = _pbCharacter1progressBar.FindById<ControlNode>("star_5");
            _star_6 = _pbCharacter1progressBar.FindById<ControlNode>("star_6");
            _star_7 = _pbCharacter1progressBar.FindById<ControlNode>("star_7");
            _star_8 = _pbCharacter1progressBar.FindById<ControlNode>("star_8");
            _star_9 = _pbCharacter1progressBar.FindById<ControlNode>("star_9");
            _star_10 = _pbCharacter1progressBar.FindById<ControlNode>("star_10");
            _star_11 = _pbCharacter1progressBar.FindById<ControlNode>("star_11");
            _star_12 = _pbCharacter1progressBar.FindById<ControlNode>("star_12");
            _star_13 = _pbCharacter1progressBar.FindById<ControlNode>("star_13");
            _star_14 = _pbCharacter1progressBar.FindById<ControlNode>("star_14");
            _star_15 = _pbCharacter1progressBar.FindById<ControlNode>("star_15");
            _star_16 = _pbCharacter1progressBar.FindById<ControlNode>("star_16");
            _star_17 = _pbCharacter1progressBar.FindById<ControlNode>("star_17");
            _star_18 = _pbCharacter1progressBar.FindById<ControlNode>("star_18");
            _star_19 = _pbCharacter1progressBar.FindById<ControlNode>("star_19");
            _star_20 = _pbCharacter1progressBar.FindById<ControlNode>("star_20");
            _star_21 = _pbCharacter1progressBar.FindById<ControlNode>("star_21");
            // Stars 22 to 43 are searched inside the second character's progress bar.
            _star_22 = _pbCharacter2progressBar.FindById<ControlNode>("star_22");
            _star_23 = _pbCharacter2progressBar.FindById<ControlNode>("star_23");
            _star_24 = _pbCharacter2progressBar.FindById<ControlNode>("star_24");
            _star_25 = _pbCharacter2progressBar.FindById<ControlNode>("star_25");
            _star_26 = _pbCharacter2progressBar.FindById<ControlNode>("star_26");
            _star_27 = _pbCharacter2progressBar.FindById<ControlNode>("star_27");
            _star_28 = _pbCharacter2progressBar.FindById<ControlNode>("star_28");
            _star_29 = _pbCharacter2progressBar.FindById<ControlNode>("star_29");
            _star_30 = _pbCharacter2progressBar.FindById<ControlNode>("star_30");
            _star_31 = _pbCharacter2progressBar.FindById<ControlNode>("star_31");
            _star_32 = _pbCharacter2progressBar.FindById<ControlNode>("star_32");
            _star_33 = _pbCharacter2progressBar.FindById<ControlNode>("star_33");
            _star_34 = _pbCharacter2progressBar.FindById<ControlNode>("star_34");
            _star_35 = _pbCharacter2progressBar.FindById<ControlNode>("star_35");
            _star_36 = _pbCharacter2progressBar.FindById<ControlNode>("star_36");
            _star_37 = _pbCharacter2progressBar.FindById<ControlNode>("star_37");
            _star_38 = _pbCharacter2progressBar.FindById<ControlNode>("star_38");
            _star_39 = _pbCharacter2progressBar.FindById<ControlNode>("star_39");
            _star_40 = _pbCharacter2progressBar.FindById<ControlNode>("star_40");
            _star_41 = _pbCharacter2progressBar.FindById<ControlNode>("star_41");
            _star_42 = _pbCharacter2progressBar.FindById<ControlNode>("star_42");
            _star_43 = _pbCharacter2progressBar.FindById<ControlNode>("star_43");
            // Stars 44 to 63 are searched inside the third character's progress bar.
            _star_44 = _pbCharacter3progressBar.FindById<ControlNode>("star_44");
            _star_45 = _pbCharacter3progressBar.FindById<ControlNode>("star_45");
            _star_46 = _pbCharacter3progressBar.FindById<ControlNode>("star_46");
            _star_47 = _pbCharacter3progressBar.FindById<ControlNode>("star_47");
            _star_48 = _pbCharacter3progressBar.FindById<ControlNode>("star_48");
            _star_49 = _pbCharacter3progressBar.FindById<ControlNode>("star_49");
            _star_50 = _pbCharacter3progressBar.FindById<ControlNode>("star_50");
            _star_51 = _pbCharacter3progressBar.FindById<ControlNode>("star_51");
            _star_52 = _pbCharacter3progressBar.FindById<ControlNode>("star_52");
            _star_53 = _pbCharacter3progressBar.FindById<ControlNode>("star_53");
            _star_54 = _pbCharacter3progressBar.FindById<ControlNode>("star_54");
            _star_55 = _pbCharacter3progressBar.FindById<ControlNode>("star_55");
            _star_56 = _pbCharacter3progressBar.FindById<ControlNode>("star_56");
            _star_57 = _pbCharacter3progressBar.FindById<ControlNode>("star_57");
            _star_58 = _pbCharacter3progressBar.FindById<ControlNode>("star_58");
            _star_59 = _pbCharacter3progressBar.FindById<ControlNode>("star_59");
            _star_60 = _pbCharacter3progressBar.FindById<ControlNode>("star_60");
            _star_61 = _pbCharacter3progressBar.FindById<ControlNode>("star_61");
            _star_62 = _pbCharacter3progressBar.FindById<ControlNode>("star_62");
            _star_63 = _pbCharacter3progressBar.FindById<ControlNode>("star_63");
            // Stars 64 to 84 are searched inside the fourth character's progress bar, with 77
            // looked up before 76.
            _star_64 = _pbCharacter4progressBar.FindById<ControlNode>("star_64");
            _star_65 = _pbCharacter4progressBar.FindById<ControlNode>("star_65");
            _star_66 = _pbCharacter4progressBar.FindById<ControlNode>("star_66");
            _star_67 = _pbCharacter4progressBar.FindById<ControlNode>("star_67");
            _star_68 = _pbCharacter4progressBar.FindById<ControlNode>("star_68");
            _star_69 = _pbCharacter4progressBar.FindById<ControlNode>("star_69");
            _star_70 = _pbCharacter4progressBar.FindById<ControlNode>("star_70");
            _star_71 = _pbCharacter4progressBar.FindById<ControlNode>("star_71");
            _star_72 = _pbCharacter4progressBar.FindById<ControlNode>("star_72");
            _star_73 = _pbCharacter4progressBar.FindById<ControlNode>("star_73");
            _star_74 = _pbCharacter4progressBar.FindById<ControlNode>("star_74");
            _star_75 = _pbCharacter4progressBar.FindById<ControlNode>("star_75");
            _star_77 = _pbCharacter4progressBar.FindById<ControlNode>("star_77");
            _star_76 = _pbCharacter4progressBar.FindById<ControlNode>("star_76");
            _star_78 = _pbCharacter4progressBar.FindById<ControlNode>("star_78");
            _star_79 = _pbCharacter4progressBar.FindById<ControlNode>("star_79");
            _star_80 = _pbCharacter4progressBar.FindById<ControlNode>("star_80");
            _star_81 = _pbCharacter4progressBar.FindById<ControlNode>("star_81");
            _star_82 = _pbCharacter4progressBar.FindById<ControlNode>("star_82");
            _star_83 = _pbCharacter4progressBar.FindById<ControlNode>("star_83");
            _star_84 = _pbCharacter4progressBar.FindById<ControlNode>("star_84");
            // Stars 85 to 104 are searched inside the fifth character's progress bar.
            _star_85 = _pbCharacter5progressBar.FindById<ControlNode>("star_85");
            _star_86 = _pbCharacter5progressBar.FindById<ControlNode>("star_86");
            _star_87 = _pbCharacter5progressBar.FindById<ControlNode>("star_87");
            _star_88 = _pbCharacter5progressBar.FindById<ControlNode>("star_88");
            _star_89 = _pbCharacter5progressBar.FindById<ControlNode>("star_89");
            _star_90 = _pbCharacter5progressBar.FindById<ControlNode>("star_90");
            _star_91 = _pbCharacter5progressBar.FindById<ControlNode>("star_91");
            _star_92 = _pbCharacter5progressBar.FindById<ControlNode>("star_92");
            _star_93 = _pbCharacter5progressBar.FindById<ControlNode>("star_93");
            _star_94 = _pbCharacter5progressBar.FindById<ControlNode>("star_94");
            _star_95 = _pbCharacter5progressBar.FindById<ControlNode>("star_95");
            _star_96 = _pbCharacter5progressBar.FindById<ControlNode>("star_96");
            _star_97 = _pbCharacter5progressBar.FindById<ControlNode>("star_97");
            _star_98 = _pbCharacter5progressBar.FindById<ControlNode>("star_98");
            _star_99 = _pbCharacter5progressBar.FindById<ControlNode>("star_99");
            _star_100 = _pbCharacter5progressBar.FindById<ControlNode>("star_100");
            _star_101 = _pbCharacter5progressBar.FindById<ControlNode>("star_101");
            _star_102 = _pbCharacter5progressBar.FindById<ControlNode>("star_102");
            _star_103 = _pbCharacter5progressBar.FindById<ControlNode>("star_103");
            _star_104 = _pbCharacter5progressBar.FindById<ControlNode>("star_104");
            // Runs only once every field above has been assigned.
            base.InitializeComponents();
        }
    }
}
