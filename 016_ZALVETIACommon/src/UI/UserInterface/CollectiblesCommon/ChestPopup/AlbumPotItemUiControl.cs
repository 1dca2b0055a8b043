/*
 * Drives one item cell in a pot popup by sending named events to state machines on child nodes of
 * a scene object. InitializeComponents looks up those nodes by id beneath "animStates", so every
 * setter and method here depends on it having run first. Rareness and SetNewBadge turn integers
 * into star and group events and fall back to the first variant for values they do not map. The
 * badge helpers pair a text value or a second indicator with an indication event, and the States
 * constants are the event strings shared by all the nodes.
 */
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Tools;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    [DynamicSceneResource("{LantavexJourney}/PotPopup/item.object", SceneAspect.NotSet)]
    [NotUniquePerMoment(15)]
    public class AlbumPotItemUiControl : LayoutElementUiControl
    {
        /// <summary>
        /// Event names passed to SendEvent; the same "off"/"on" strings serve both the elite and
        /// the SC indicator machines.
        /// </summary>
        public static class States
        {
            public const string Static = "static";
            public const string Init = "init";

            public const string Common = "common";
            public const string StarConverter = "starConverter";

            public const string HideStar = "hideStar";
            /// <summary>
            /// Rareness reaches the 2 to 5 star events directly and sends 1_stars for any other
            /// value, while hideStar is sent only by Stars_HideStar.
            /// </summary>
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";

            /// <summary>
            /// Empty, Group13 and Steps are sent only by their own public methods; SetNewBadge
            /// stops at group12.
            /// </summary>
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

        /// <summary>
        /// All node fields stay null until InitializeComponents assigns them, so calling any member
        /// earlier fails on a null reference.
        /// </summary>
        protected ControlNode _animStates;
        protected ControlNode _bgStates;
        /// <summary>
        /// Also exposed as ImageHolder, typed as the ContainerNode base so callers can place an
        /// item image inside it.
        /// </summary>
        protected ColorCorrectionNode _itemImageBounds;
        /// <summary>
        /// Used only as the search root for _itemsName.
        /// </summary>
        protected RenderStatesNode _itemsTxt;
        protected ControlNode _stars;
        /// <summary>
        /// One machine holds the group badges, the multiplier badge and the steps state, so each of
        /// those events replaces whichever one was shown before.
        /// </summary>
        protected ControlNode _indicationStates;
        protected ControlNode _eliteIndicator;
        protected ControlNode _sCIndicator;

        protected MultilineBitmapTextNode _itemsName;
        protected MultilineBitmapTextNode _multiplierValue;
        protected MultilineBitmapTextNode _stepsValue;

        public ContainerNode ImageHolder => _itemImageBounds;

        /// <summary>
        /// Write-only: the value goes straight to the text renderer of the itemsName node.
        /// </summary>
        public string Name
        {
            set => _itemsName.TextRenderer.Text = value;
        }

        /// <summary>
        /// Write-only: for example 3 sends "3_stars", while 0, 1, 6 or a negative value all fall to
        /// the default and send "1_stars".
        /// </summary>
        public int Rareness
        {
            set
            {
                switch (value)
                {
                    case 2:
                        Stars_2Stars();
                        return;
                    case 3:
                        Stars_3Stars();
                        return;
                    case 4:
                        Stars_4Stars();
                        return;
                    case 5:
                        Stars_5Stars();
                        return;
                    default:
                        Stars_1Stars();
                        return;
                }
            }
        }

        public AlbumPotItemUiControl(BoundsLayoutElementNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// The group is zero-based and shifted by one, so 0 sends group1 and 11 sends group12; 12
        /// or -1 hit the default and also send group1.
        /// </summary>
        public void SetNewBadge(int group)
        {
            switch (group)
            {
                case 0:
                    IndicationStates_Group1();
                    return;
                case 1:
                    IndicationStates_Group2();
                    return;
                case 2:
                    IndicationStates_Group3();
                    return;
                case 3:
                    IndicationStates_Group4();
                    return;
                case 4:
                    IndicationStates_Group5();
                    return;
                case 5:
                    IndicationStates_Group6();
                    return;
                case 6:
                    IndicationStates_Group7();
                    return;
                case 7:
                    IndicationStates_Group8();
                    return;
                case 8:
                    IndicationStates_Group9();
                    return;
                case 9:
                    IndicationStates_Group10();
                    return;
                case 10:
                    IndicationStates_Group11();
                    return;
                case 11:
                    IndicationStates_Group12();
                    return;
                default:
                    IndicationStates_Group1();
                    return;
            }
        }

        /// <summary>
        /// Writes the number first, then switches the indication machine to "multiplier", which
        /// removes any group badge set by SetNewBadge.
        /// </summary>
        public void SetMultiplierBadge(int multipliersAppliedMultiplier)
        {
            _multiplierValue.TextRenderer.Number = multipliersAppliedMultiplier;
            IndicationStates_Multiplier();
        }

        /// <summary>
        /// Only switches the indicator on; nothing here turns it off except a separate call to
        /// EliteIndicator_Off.
        /// </summary>
        public void SetEliteBadge()
        {
            EliteIndicator_On();
        }

        /// <summary>
        /// Touches two separate machines: the SC indicator is turned on and the background moves to
        /// its star converter state. Neither one is reverted here; SCIndicator_Off and
        /// BgStates_Common have to be called for that.
        /// </summary>
        public void SetItemStarConverterBackgroundState()
        {
            SCIndicator_On();

            BgStates_StarConverter();
        }

        /// <summary>
        /// Each method below sends a single event to one node's state machine and does nothing
        /// else.
        /// </summary>
        public void AnimStates_Static()
        {
            _animStates.StateMachine.SendEvent(States.Static);
        }

        public void AnimStates_Init()
        {
            _animStates.StateMachine.SendEvent(States.Init);
        }

        public void BgStates_Common()
        {
            _bgStates.StateMachine.SendEvent(States.Common);
        }

        public void BgStates_StarConverter()
        {
            _bgStates.StateMachine.SendEvent(States.StarConverter);
        }

        /// <summary>
        /// Unlike the rareness values, this is the only way to send hideStar.
        /// </summary>
        public void Stars_HideStar()
        {
            _stars.StateMachine.SendEvent(States.HideStar);
        }

        public void Stars_1Stars()
        {
            _stars.StateMachine.SendEvent(States.N1Stars);
        }

        public void Stars_2Stars()
        {
            _stars.StateMachine.SendEvent(States.N2Stars);
        }

        public void Stars_3Stars()
        {
            _stars.StateMachine.SendEvent(States.N3Stars);
        }

        public void Stars_4Stars()
        {
            _stars.StateMachine.SendEvent(States.N4Stars);
        }

        public void Stars_5Stars()
        {
            _stars.StateMachine.SendEvent(States.N5Stars);
        }

        /// <summary>
        /// Not used by SetNewBadge; call this directly to clear the indication state.
        /// </summary>
        public void IndicationStates_Empty()
        {
            _indicationStates.StateMachine.SendEvent(States.Empty);
        }

        public void IndicationStates_Group1()
        {
            _indicationStates.StateMachine.SendEvent(States.Group1);
        }

        public void IndicationStates_Group2()
        {
            _indicationStates.StateMachine.SendEvent(States.Group2);
        }

        public void IndicationStates_Group3()
        {
            _indicationStates.StateMachine.SendEvent(States.Group3);
        }

        public void IndicationStates_Group4()
        {
            _indicationStates.StateMachine.SendEvent(States.Group4);
        }

        public void IndicationStates_Group5()
        {
            _indicationStates.StateMachine.SendEvent(States.Group5);
        }

        public void IndicationStates_Group6()
        {
            _indicationStates.StateMachine.SendEvent(States.Group6);
        }

        public void IndicationStates_Group7()
        {
            _indicationStates.StateMachine.SendEvent(States.Group7);
        }

        public void IndicationStates_Group8()
        {
            _indicationStates.StateMachine.SendEvent(States.Group8);
        }

        public void IndicationStates_Group9()
        {
            _indicationStates.StateMachine.SendEvent(States.Group9);
        }

        public void IndicationStates_Group10()
        {
            _indicationStates.StateMachine.SendEvent(States.Group10);
        }

        public void IndicationStates_Group11()
        {
            _indicationStates.StateMachine.SendEvent(States.Group11);
        }

        public void IndicationStates_Group12()
        {
            _indicationStates.StateMachine.SendEvent(States.Group12);
        }

        public void IndicationStates_Group13()
        {
            _indicationStates.StateMachine.SendEvent(States.Group13);
        }

        public void IndicationStates_Multiplier()
        {
            _indicationStates.StateMachine.SendEvent(States.Multiplier);
        }

        public void IndicationStates_Steps()
        {
            _indicationStates.StateMachine.SendEvent(States.Steps);
        }

        /// <summary>
        /// Off and On share their strings with SCIndicator_Off and SCIndicator_On, but go to a
        /// different node.
        /// </summary>
        public void EliteIndicator_Off()
        {
            _eliteIndicator.StateMachine.SendEvent(States.Off);
        }

        public void EliteIndicator_On()
        {
            _eliteIndicator.StateMachine.SendEvent(States.On);
        }

        public void SCIndicator_Off()
        {
            _sCIndicator.StateMachine.SendEvent(States.Off);
        }

        public void SCIndicator_On()
        {
            _sCIndicator.StateMachine.SendEvent(States.On);
        }

        /// <summary>
        /// The order of lookups matters: _animStates has to be found first because every other node
        /// is searched beneath it. _itemsTxt and _indicationStates in turn have to exist before the
        /// text nodes are looked up inside them. base.InitializeComponents runs only after all
        /// fields are assigned.
        /// </summary>
        protected override void InitializeComponents()
        {
            _animStates = _sceneObject.FindById<ControlNode>("animStates");
            _bgStates = _animStates.FindById<ControlNode>("bgStates");
            _itemImageBounds = _animStates.FindById<ColorCorrectionNode>("itemImageBounds");
            _itemsTxt = _animStates.FindById<RenderStatesNode>("itemsTxt");
            _stars = _animStates.FindById<ControlNode>("stars");
            _indicationStates = _animStates.FindById<ControlNode>("indicationStates");
            _eliteIndicator = _animStates.FindById<ControlNode>("eliteIndicator");
            // This id is written as "SCIndicator", with capitals, unlike the other node ids.
            _sCIndicator = _animStates.FindById<ControlNode>("SCIndicator");

            _itemsName = _itemsTxt.FindById<MultilineBitmapTextNode>("itemsName");
            // The multiplier and steps text nodes sit under indicationStates, not under itemsTxt.
            _multiplierValue = _indicationStates.FindById<MultilineBitmapTextNode>("multiplierValue");
            _stepsValue = _indicationStates.FindById<MultilineBitmapTextNode>("stepsValue");

            base.InitializeComponents();
        }
    }
}
