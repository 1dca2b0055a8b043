/*
 * Draws one special item tile in a pot popup, as a layout element. InitializeComponents resolves
 * nearly every node under animStates, then finds the texts nested under pegasusTxt and
 * pegasusIndicationStates. Callers set a name, a star rareness and an indication badge. Group,
 * steps and multiplier badges all drive the single pegasusIndicationStates machine. Other methods
 * switch the animation and background states and two separate on/off indicators. The image and
 * badge holders are exposed as containers for callers to fill.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    using JetBrains.Annotations;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Screen;

    /// <summary>
    /// The scene object named here must contain animStates and every child id that
    /// InitializeComponents searches for.
    /// </summary>
    [DynamicSceneResource("{LantavexJourney}/PotPopup/pegasus.object")]
    public class AlbumPotSpecialItemUiControl : LayoutElementUiControl
    {
        /// <summary>
        /// Root of every other lookup in this control, so it must be resolved first.
        /// </summary>
        [NotNull] protected ControlNode _animStates;
        [NotNull] protected ControlNode _bgStates;
        /// <summary>
        /// Typed as a color correction node in the scene, but exposed to callers only as a
        /// container through ImageHolder.
        /// </summary>
        [NotNull] protected ColorCorrectionNode _pegasusImageBounds;
        [NotNull] protected RenderStatesNode _pegasusTxt;
        [NotNull] protected ControlNode _pegasusStars;
        [NotNull] protected ControlNode _pegasusIndicationStates;
        [NotNull] protected ControlNode _eliteIndicator;
        [NotNull] protected ControlNode _sCIndicator;
        /// <summary>
        /// Exposed through BadgeHolder. It is separate from the indication state node that shows
        /// group, steps or multiplier badges.
        /// </summary>
        [NotNull] protected RenderStatesNode _indicatorHolder;
        [NotNull] protected MultilineBitmapTextNode _pegasusName;
        /// <summary>
        /// Lives inside the indication state node, so it belongs to the multiplier badge state.
        /// </summary>
        [NotNull] protected MultilineBitmapTextNode _multiplierValue;
        /// <summary>
        /// Also lives inside the indication state node, and is used by the steps badge.
        /// </summary>
        [NotNull] protected MultilineBitmapTextNode _stepsValue;

        public AlbumPotSpecialItemUiControl([NotNull] BoundsLayoutElementNode rootNode) : base(rootNode) { }

        /// <summary>
        /// Callers put the item image under the color correction node found in animStates.
        /// </summary>
        [NotNull]
        public ContainerNode ImageHolder => _pegasusImageBounds;

        /// <summary>
        /// Container for a badge control supplied by the caller.
        /// </summary>
        [NotNull]
        public ContainerNode BadgeHolder => _indicatorHolder;

        /// <summary>
        /// Write-only. The value goes straight into the name text renderer.
        /// </summary>
        public string Name { set => _pegasusName.TextRenderer.Text = value; }

        /// <summary>
        /// Write-only. Values 2 to 5 select the matching star count. Everything else, including 1,
        /// 0, negatives and values above 5, falls back to one star. For example, 7 sends "1_stars".
        /// Setting this never sends HideStar.
        /// </summary>
        public int Rareness
        {
            set
            {
                switch (value)
                {
                    case 2:
                        PegasusStars_2Stars();
                        break;
                    case 3:
                        PegasusStars_3Stars();
                        break;
                    case 4:
                        PegasusStars_4Stars();
                        break;
                    case 5:
                        PegasusStars_5Stars();
                        break;
                    default:
                        PegasusStars_1Stars();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a zero-based group index to one-based state names. For example, 0 sends "group1"
        /// and 11 sends "group12". A negative index or one of 12 or more falls back to "group1", so
        /// Group13 is never reached from here.
        /// </summary>
        public void SetNewBadge(int group)
        {
            switch (group)
            {
                case 0:
                    PegasusIndicationStates_Group1();
                    break;
                case 1:
                    PegasusIndicationStates_Group2();
                    break;
                case 2:
                    PegasusIndicationStates_Group3();
                    break;
                case 3:
                    PegasusIndicationStates_Group4();
                    break;
                case 4:
                    PegasusIndicationStates_Group5();
                    break;
                case 5:
                    PegasusIndicationStates_Group6();
                    break;
                case 6:
                    PegasusIndicationStates_Group7();
                    break;
                case 7:
                    PegasusIndicationStates_Group8();
                    break;
                case 8:
                    PegasusIndicationStates_Group9();
                    break;
                case 9:
                    PegasusIndicationStates_Group10();
                    break;
                case 10:
                    PegasusIndicationStates_Group11();
                    break;
                case 11:
                    PegasusIndicationStates_Group12();
                    break;
                default:
                    PegasusIndicationStates_Group1();
                    break;
            }
        }

        /// <summary>
        /// The number is written before the state switch, so the value is already in the steps text
        /// when the steps badge state is entered.
        /// </summary>
        public void SetStepsBadge(int steps)
        {
            _stepsValue.TextRenderer.Number = steps;
            PegasusIndicationStates_Steps();
        }

        /// <summary>
        /// Follows the same order as the steps badge: write the value first, then switch the shared
        /// indication machine to the multiplier state.
        /// </summary>
        public void SetMultiplierBadge(int multiplier)
        {
            _multiplierValue.TextRenderer.Number = multiplier;
            PegasusIndicationStates_Multiplier();
        }

        /// <summary>
        /// The animation state machine is the parent node of all the other nodes this control
        /// drives.
        /// </summary>
        public void AnimStates_Static() { _animStates.StateMachine.SendEvent(States.Static); }

        public void AnimStates_Init() { _animStates.StateMachine.SendEvent(States.Init); }

        /// <summary>
        /// The background machine switches between the common look and the star converter look.
        /// </summary>
        public void BgStates_Common() { _bgStates.StateMachine.SendEvent(States.Common); }

        public void BgStates_StarConverter() { _bgStates.StateMachine.SendEvent(States.StarConverter); }

        /// <summary>
        /// Hides the stars through the same machine that Rareness drives. It is the only method
        /// that sends HideStar.
        /// </summary>
        public void PegasusStars_HideStar() { _pegasusStars.StateMachine.SendEvent(States.HideStar); }

        public void PegasusStars_1Stars() { _pegasusStars.StateMachine.SendEvent(States.N1Stars); }

        public void PegasusStars_2Stars() { _pegasusStars.StateMachine.SendEvent(States.N2Stars); }

        public void PegasusStars_3Stars() { _pegasusStars.StateMachine.SendEvent(States.N3Stars); }

        public void PegasusStars_4Stars() { _pegasusStars.StateMachine.SendEvent(States.N4Stars); }

        public void PegasusStars_5Stars() { _pegasusStars.StateMachine.SendEvent(States.N5Stars); }

        /// <summary>
        /// Sends "empty" to the shared indication machine, which also receives the group, steps and
        /// multiplier events.
        /// </summary>
        public void PegasusIndicationStates_Empty() { _pegasusIndicationStates.StateMachine.SendEvent(States.Empty); }

        public void PegasusIndicationStates_Group1() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group1); }

        public void PegasusIndicationStates_Group2() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group2); }

        public void PegasusIndicationStates_Group3() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group3); }

        public void PegasusIndicationStates_Group4() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group4); }

        public void PegasusIndicationStates_Group5() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group5); }

        public void PegasusIndicationStates_Group6() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group6); }

        public void PegasusIndicationStates_Group7() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group7); }

        public void PegasusIndicationStates_Group8() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group8); }

        public void PegasusIndicationStates_Group9() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group9); }

        public void PegasusIndicationStates_Group10() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group10); }

        public void PegasusIndicationStates_Group11() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group11); }

        public void PegasusIndicationStates_Group12() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group12); }

        public void PegasusIndicationStates_Group13() { _pegasusIndicationStates.StateMachine.SendEvent(States.Group13); }

        public void PegasusIndicationStates_Multiplier()
        {
            _pegasusIndicationStates.StateMachine.SendEvent(States.Multiplier);
        }

        public void PegasusIndicationStates_Steps() { _pegasusIndicationStates.StateMachine.SendEvent(States.Steps); }

        /// <summary>
        /// The elite and SC indicators each have their own state machine but share the "off" and
        /// "on" event strings.
        /// </summary>
        public void EliteIndicator_Off() { _eliteIndicator.StateMachine.SendEvent(States.Off); }

        public void EliteIndicator_On() { _eliteIndicator.StateMachine.SendEvent(States.On); }

        public void SCIndicator_Off() { _sCIndicator.StateMachine.SendEvent(States.Off); }

        public void SCIndicator_On() { _sCIndicator.StateMachine.SendEvent(States.On); }

        #region Scene

        /// <summary>
        /// animStates is looked up in the scene object first. All other nodes are searched under
        /// it, and the name, multiplier and steps texts under their own parents. The base
        /// initialization runs after every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _animStates = _sceneObject.FindById<ControlNode>("animStates");
            _bgStates = _animStates.FindById<ControlNode>("bgStates");
            _pegasusImageBounds = _animStates.FindById<ColorCorrectionNode>("pegasusImageBounds");
            _pegasusTxt = _animStates.FindById<RenderStatesNode>("pegasusTxt");
            _pegasusStars = _animStates.FindById<ControlNode>("pegasusStars");
            _pegasusIndicationStates = _animStates.FindById<ControlNode>("pegasusIndicationStates");
            _eliteIndicator = _animStates.FindById<ControlNode>("eliteIndicator");
            _sCIndicator = _animStates.FindById<ControlNode>("SCIndicator");
            _indicatorHolder = _animStates.FindById<RenderStatesNode>("indicatorHolder");
            _pegasusName = _pegasusTxt.FindById<MultilineBitmapTextNode>("pegasusName");
            _multiplierValue = _pegasusIndicationStates.FindById<MultilineBitmapTextNode>("multiplierValue");
            _stepsValue = _pegasusIndicationStates.FindById<MultilineBitmapTextNode>("stepsValue");

            base.InitializeComponents();
        }

        /// <summary>
        /// The star events here use an underscore form, for example "1_stars". They must match this
        /// scene object, not the forms used by the big-view popups.
        /// </summary>
        public static class States
        {
            public const string Static = "static";
            public const string Init = "init";
            public const string Common = "common";
            public const string StarConverter = "starConverter";
            public const string HideStar = "hideStar";
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
            public const string Empty = "empty";
            public const string Group1 = "group1";
            public const string Group2 = "group2";
            public const string Group3 = "group3";
            public const string Group4 = "group4";
            public const string Group5 = "group5";
            public const string Group6 = "group6";
            public const string Group7 = "group7";
            public const string Group8 = "group8";
            public const string Group9 = "group9";
            public const string Group10 = "group10";
            public const string Group11 = "group11";
            public const string Group12 = "group12";
            public const string Group13 = "group13";
            public const string Multiplier = "multiplier";
            public const string Steps = "steps";
            public const string Off = "off";
            public const string On = "on";
        }

        #endregion
    }
}
