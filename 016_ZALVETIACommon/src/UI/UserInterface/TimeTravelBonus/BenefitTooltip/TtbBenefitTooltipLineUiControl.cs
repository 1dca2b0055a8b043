/*
 * Drives one row of a benefits tooltip that holds up to two benefit slots. InitializeComponents
 * finds the row node and then, under each of the two slot nodes, the same set of child ids, so
 * each slot gets its own text, holder, stars and rarity nodes. OnInitialize bundles each slot's
 * nodes into a TtbBenefitTooltipIcon and exposes both through Icons. Callers fill the slots
 * through Icons and pick the one- or two-slot layout with SetIconsCount. The remaining public
 * methods each send one fixed string from States to one node's state machine, choosing the benefit
 * kind, star count or rarity a slot shows.
 */
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.TimeTravelBonus.BenefitTooltip
{
    [NotUniquePerMoment(2)]
    [SceneResource("TimeTravelBonus/TtbBenefitsTooltip/iconsLine.object")]
    public class TtbBenefitTooltipLineUiControl : UiControl
    {
        #region Protected Fields

        /// <summary>
        /// Row node whose state machine switches between the one-slot and two-slot layout; both
        /// slot nodes are looked up beneath it.
        /// </summary>
        protected ControlNode _iconsLine;

        /// <summary>
        /// Second slot's root. Its state machine takes the benefit-kind events sent by the
        /// BenefitIcon2_* methods, and every _benefitIcon2* field below is looked up beneath it.
        /// </summary>
        protected ControlNode _benefitIcon2;

        /// <summary>
        /// First slot's root, mirroring _benefitIcon2 for the BenefitIcon1_* methods and the
        /// _benefitIcon1* fields.
        /// </summary>
        protected ControlNode _benefitIcon1;

        /// <summary>
        /// Handed to the icon bundle as CardCountTextNode, not under a name matching its scene id
        /// "amountText".
        /// </summary>
        protected BitmapTextNode _benefitIcon2amountText;

        protected BitmapTextNode _benefitIcon1amountText;

        /// <summary>
        /// Passed to the icon bundle as PegasusTooltipHolder; the class itself never adds children
        /// to it.
        /// </summary>
        protected ContainerNode _benefitIcon2pegasusIconTooltip;

        protected ContainerNode _benefitIcon1pegasusIconTooltip;

        /// <summary>
        /// Passed to the icon bundle as IconHolder.
        /// </summary>
        protected ContainerNode _benefitIcon2benefitIconsHolder;

        protected ContainerNode _benefitIcon1benefitIconsHolder;

        protected BitmapTextNode _benefitIcon2ticketAmountText;

        protected BitmapTextNode _benefitIcon1ticketAmountText;

        /// <summary>
        /// Handed to the icon bundle as TicketValueTextNode, while ticketAmountText becomes
        /// TicketAmountTextNode.
        /// </summary>
        protected BitmapTextNode _benefitIcon2ticketTxt;

        protected BitmapTextNode _benefitIcon1ticketTxt;

        /// <summary>
        /// Handed to the icon bundle as SpTextNode.
        /// </summary>
        protected BitmapTextNode _benefitIcon2statusPointText;

        protected BitmapTextNode _benefitIcon1statusPointText;

        protected BitmapTextNode _benefitIcon2boostDurationTxt;

        protected BitmapTextNode _benefitIcon1boostDurationTxt;

        protected BitmapTextNode _benefitIcon2extraPickTxt;

        protected BitmapTextNode _benefitIcon1extraPickTxt;

        protected BitmapTextNode _benefitIcon2skipMissionCardAmountTxt;

        protected BitmapTextNode _benefitIcon1skipMissionCardAmountTxt;

        protected BitmapTextNode _benefitIcon2extraKeyTxt;

        protected BitmapTextNode _benefitIcon1extraKeyTxt;
        
        /// <summary>
        /// Handed to the icon bundle as BarAmountTextNode.
        /// </summary>
        protected BitmapTextNode _benefitIcon2barTxt;

        protected BitmapTextNode _benefitIcon1barTxt;

        /// <summary>
        /// Star display node whose state machine takes "default" or one of the "1_stars" to
        /// "5_stars" events.
        /// </summary>
        protected ControlNode _benefitIcon2stars_show;

        protected ControlNode _benefitIcon1stars_show;

        /// <summary>
        /// Rarity display node whose state machine takes "default" or one of the "1_rarity" to
        /// "5_rarity" events.
        /// </summary>
        protected ControlNode _benefitIcon2rarity_show;

        protected ControlNode _benefitIcon1rarity_show;
        #endregion

        #region Public Properties

        /// <summary>
        /// Null until OnInitialize runs; after that it holds exactly two bundles, index 0 for slot
        /// 1 and index 1 for slot 2, and a repeated OnInitialize replaces the list.
        /// </summary>
        public IList<TtbBenefitTooltipIcon> Icons { get; private set; }

        #endregion
        #region Constructors

        public TtbBenefitTooltipLineUiControl(AbstractNode root) : base(root)
        {

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Copies node references out of the fields, so InitializeComponents must already have
        /// filled them; otherwise the bundles would capture nulls that later assignments do not
        /// update.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Slot 1 bundle. The property names differ from the scene ids, e.g. amountText becomes
            // CardCountTextNode and statusPointText becomes SpTextNode, so check this mapping
            // before renaming either side.
            var icon1 = new TtbBenefitTooltipIcon()
            {
                MainIconNode = _benefitIcon1,
                IconHolder = _benefitIcon1benefitIconsHolder,
                ChestStarsNode = _benefitIcon1stars_show,
                BoxRarityNode = _benefitIcon1rarity_show,
                CardCountTextNode = _benefitIcon1amountText,
                SpTextNode = _benefitIcon1statusPointText,
                TicketAmountTextNode = _benefitIcon1ticketAmountText,
                TicketValueTextNode = _benefitIcon1ticketTxt,
                BoostDurationTextNode = _benefitIcon1boostDurationTxt,
                ExtraPicksTextNode = _benefitIcon1extraPickTxt,
                ExtraKeysTextNode = _benefitIcon1extraKeyTxt,
                SkipMissionCardTextNode = _benefitIcon1skipMissionCardAmountTxt,
                PegasusTooltipHolder = _benefitIcon1pegasusIconTooltip,
                BarAmountTextNode = _benefitIcon1barTxt,
            };

            // Slot 2 bundle with the same property-to-node mapping as icon1; a node added to one
            // slot needs the same line here.
            var icon2 = new TtbBenefitTooltipIcon()
            {
                MainIconNode = _benefitIcon2,
                IconHolder = _benefitIcon2benefitIconsHolder,
                ChestStarsNode = _benefitIcon2stars_show,
                BoxRarityNode = _benefitIcon2rarity_show,
                CardCountTextNode = _benefitIcon2amountText,
                SpTextNode = _benefitIcon2statusPointText,
                TicketAmountTextNode = _benefitIcon2ticketAmountText,
                TicketValueTextNode = _benefitIcon2ticketTxt,
                BoostDurationTextNode = _benefitIcon2boostDurationTxt,
                ExtraPicksTextNode = _benefitIcon2extraPickTxt,
                ExtraKeysTextNode = _benefitIcon2extraKeyTxt,
                SkipMissionCardTextNode = _benefitIcon2skipMissionCardAmountTxt,
                PegasusTooltipHolder = _benefitIcon2pegasusIconTooltip,
                BarAmountTextNode = _benefitIcon2barTxt,
            };

            // List order fixes the index callers use: icon1 first, so Icons[0] always refers to
            // _benefitIcon1 nodes.
            Icons = new List<TtbBenefitTooltipIcon>()
            {
                icon1,
                icon2,
            };
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Any count above 1 selects the two-slot layout, e.g. 2 or 5 give "twoIcon", while 1, 0 or
        /// a negative value give "oneIcon". Unlike the IconsLine_* helpers, this goes through
        /// PostStateMachineEvent on the node.
        /// </summary>
        public void SetIconsCount(int iconsCount)
        {
            _iconsLine.PostStateMachineEvent(iconsCount > 1 ? States.TwoIcon : States.OneIcon);
        }
        #endregion !Public Methods

        #region Private Methods

        #region StatesMethods

        #region _iconsLine
        /// <summary>
        /// Sends the same two layout strings as SetIconsCount, but straight to the state machine
        /// with SendEvent.
        /// </summary>
        public void IconsLine_TwoIcon()
        {
            _iconsLine.StateMachine.SendEvent(States.TwoIcon);
        }

        public void IconsLine_OneIcon()
        {
            _iconsLine.StateMachine.SendEvent(States.OneIcon);
        }

        #endregion _iconsLine

        #region _benefitIcon2
        /// <summary>
        /// One method per benefit kind for slot 2, nine in all. What each kind shows is defined by
        /// the slot's state machine, not here, so the caller must also fill the matching text node
        /// in Icons[1].
        /// </summary>
        public void BenefitIcon2_Chest()
        {
            _benefitIcon2.StateMachine.SendEvent(States.Chest);
        }

        public void BenefitIcon2_Ticket()
        {
            _benefitIcon2.StateMachine.SendEvent(States.Ticket);
        }

        public void BenefitIcon2_StatusPoint()
        {
            _benefitIcon2.StateMachine.SendEvent(States.StatusPoint);
        }

        public void BenefitIcon2_TimeUnit()
        {
            _benefitIcon2.StateMachine.SendEvent(States.TimeUnit);
        }

        public void BenefitIcon2_ExtraPick()
        {
            _benefitIcon2.StateMachine.SendEvent(States.ExtraPick);
        }

        public void BenefitIcon2_SkipMissionCard()
        {
            _benefitIcon2.StateMachine.SendEvent(States.SkipMissionCard);
        }

        public void BenefitIcon2_ExtraKey()
        {
            _benefitIcon2.StateMachine.SendEvent(States.ExtraKey);
        }

        public void BenefitIcon2_Box()
        {
            _benefitIcon2.StateMachine.SendEvent(States.Box);
        }
        
        public void BenefitIcon2_Bar()
        {
            _benefitIcon2.StateMachine.SendEvent(States.Bar);
        }
        #endregion _benefitIcon2

        #region _benefitIcon2stars_show
        /// <summary>
        /// Stars have no numeric setter: the caller picks the method, e.g. three stars means
        /// calling BenefitIcon2starsShow_3Stars, which sends "3_stars". Default sends "default".
        /// </summary>
        public void BenefitIcon2starsShow_Default()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.Default);
        }

        public void BenefitIcon2starsShow_1Stars()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.N1Stars);
        }

        public void BenefitIcon2starsShow_2Stars()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.N2Stars);
        }

        public void BenefitIcon2starsShow_3Stars()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.N3Stars);
        }

        public void BenefitIcon2starsShow_4Stars()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.N4Stars);
        }

        public void BenefitIcon2starsShow_5Stars()
        {
            _benefitIcon2stars_show.StateMachine.SendEvent(States.N5Stars);
        }

        #endregion _benefitIcon2stars_show

        #region _benefitIcon2rarity_show
        /// <summary>
        /// Rarity works like stars, e.g. BenefitIcon2rarityShow_4Rarity sends "4_rarity". The two
        /// nodes are separate, so setting one does not reset the other.
        /// </summary>
        public void BenefitIcon2rarityShow_Default()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.Default);
        }

        public void BenefitIcon2rarityShow_1Rarity()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.N1Rarity);
        }

        public void BenefitIcon2rarityShow_2Rarity()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.N2Rarity);
        }

        public void BenefitIcon2rarityShow_3Rarity()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.N3Rarity);
        }

        public void BenefitIcon2rarityShow_4Rarity()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.N4Rarity);
        }

        public void BenefitIcon2rarityShow_5Rarity()
        {
            _benefitIcon2rarity_show.StateMachine.SendEvent(States.N5Rarity);
        }

        #endregion _benefitIcon2rarity_show

        #region _benefitIcon1
        /// <summary>
        /// Slot 1 counterparts of the BenefitIcon2_* kind methods, sending the same strings to
        /// _benefitIcon1; these pair with Icons[0].
        /// </summary>
        public void BenefitIcon1_Chest()
        {
            _benefitIcon1.StateMachine.SendEvent(States.Chest);
        }

        public void BenefitIcon1_Ticket()
        {
            _benefitIcon1.StateMachine.SendEvent(States.Ticket);
        }

        public void BenefitIcon1_StatusPoint()
        {
            _benefitIcon1.StateMachine.SendEvent(States.StatusPoint);
        }

        public void BenefitIcon1_TimeUnit()
        {
            _benefitIcon1.StateMachine.SendEvent(States.TimeUnit);
        }

        public void BenefitIcon1_ExtraPick()
        {
            _benefitIcon1.StateMachine.SendEvent(States.ExtraPick);
        }

        public void BenefitIcon1_SkipMissionCard()
        {
            _benefitIcon1.StateMachine.SendEvent(States.SkipMissionCard);
        }

        public void BenefitIcon1_ExtraKey()
        {
            _benefitIcon1.StateMachine.SendEvent(States.ExtraKey);
        }

        public void BenefitIcon1_Box()
        {
            _benefitIcon1.StateMachine.SendEvent(States.Box);
        }
        
        public void BenefitIcon1_Bar()
        {
            _benefitIcon1.StateMachine.SendEvent(States.Bar);
        }
        #endregion _benefitIcon1

        #region _benefitIcon1stars_show
        /// <summary>
        /// Slot 1 star events, identical in strings to the slot 2 set.
        /// </summary>
        public void BenefitIcon1starsShow_Default()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.Default);
        }

        public void BenefitIcon1starsShow_1Stars()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.N1Stars);
        }

        public void BenefitIcon1starsShow_2Stars()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.N2Stars);
        }

        public void BenefitIcon1starsShow_3Stars()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.N3Stars);
        }

        public void BenefitIcon1starsShow_4Stars()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.N4Stars);
        }

        public void BenefitIcon1starsShow_5Stars()
        {
            _benefitIcon1stars_show.StateMachine.SendEvent(States.N5Stars);
        }

        #endregion _benefitIcon1stars_show

        #region _benefitIcon1rarity_show
        /// <summary>
        /// Slot 1 rarity events, identical in strings to the slot 2 set.
        /// </summary>
        public void BenefitIcon1rarityShow_Default()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.Default);
        }

        public void BenefitIcon1rarityShow_1Rarity()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.N1Rarity);
        }

        public void BenefitIcon1rarityShow_2Rarity()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.N2Rarity);
        }

        public void BenefitIcon1rarityShow_3Rarity()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.N3Rarity);
        }

        public void BenefitIcon1rarityShow_4Rarity()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.N4Rarity);
        }

        public void BenefitIcon1rarityShow_5Rarity()
        {
            _benefitIcon1rarity_show.StateMachine.SendEvent(States.N5Rarity);
        }

        #endregion _benefitIcon1rarity_show

        #endregion StatesMethods

        #endregion Private Methods
        #region Protected Methods

        /// <summary>
        /// Both slots contain children with the same ids, such as "amountText", so each lookup is
        /// scoped to its slot node rather than the whole scene object. That is why _iconsLine and
        /// the two slot nodes must be assigned first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _iconsLine = _sceneObject.FindById<ControlNode>("iconsLine");
            _benefitIcon2 = _iconsLine.FindById<ControlNode>("benefitIcon2");
            _benefitIcon1 = _iconsLine.FindById<ControlNode>("benefitIcon1");
            // Same id searched under two parents gives two distinct nodes, one per slot.
            _benefitIcon2amountText = _benefitIcon2.FindById<BitmapTextNode>("amountText");
            _benefitIcon1amountText = _benefitIcon1.FindById<BitmapTextNode>("amountText");
            _benefitIcon2pegasusIconTooltip = _benefitIcon2.FindById<ContainerNode>("pegasusIconTooltip");
            _benefitIcon1pegasusIconTooltip = _benefitIcon1.FindById<ContainerNode>("pegasusIconTooltip");
            _benefitIcon2benefitIconsHolder = _benefitIcon2.FindById<ContainerNode>("benefitIconsHolder");
            _benefitIcon1benefitIconsHolder = _benefitIcon1.FindById<ContainerNode>("benefitIconsHolder");
            _benefitIcon2ticketAmountText = _benefitIcon2.FindById<BitmapTextNode>("ticketAmountText");
            _benefitIcon1ticketAmountText = _benefitIcon1.FindById<BitmapTextNode>("ticketAmountText");
            _benefitIcon2ticketTxt = _benefitIcon2.FindById<BitmapTextNode>("ticketTxt");
            _benefitIcon1ticketTxt = _benefitIcon1.FindById<BitmapTextNode>("ticketTxt");
            _benefitIcon2statusPointText = _benefitIcon2.FindById<BitmapTextNode>("statusPointText");
            _benefitIcon1statusPointText = _benefitIcon1.FindById<BitmapTextNode>("statusPointText");
            _benefitIcon2boostDurationTxt = _benefitIcon2.FindById<BitmapTextNode>("boostDurationTxt");
            _benefitIcon1boostDurationTxt = _benefitIcon1.FindById<BitmapTextNode>("boostDurationTxt");
            _benefitIcon2extraPickTxt = _benefitIcon2.FindById<BitmapTextNode>("extraPickTxt");
            _benefitIcon1extraPickTxt = _benefitIcon1.FindById<BitmapTextNode>("extraPickTxt");
            _benefitIcon2skipMissionCardAmountTxt = _benefitIcon2.FindById<BitmapTextNode>("skipMissionCardAmountTxt");
            _benefitIcon1skipMissionCardAmountTxt = _benefitIcon1.FindById<BitmapTextNode>("skipMissionCardAmountTxt");
            _benefitIcon2extraKeyTxt = _benefitIcon2.FindById<BitmapTextNode>("extraKeyTxt");
            _benefitIcon1extraKeyTxt = _benefitIcon1.FindById<BitmapTextNode>("extraKeyTxt");
            _benefitIcon2barTxt = _benefitIcon2.FindById<BitmapTextNode>("barTxt");
            _benefitIcon1barTxt = _benefitIcon1.FindById<BitmapTextNode>("barTxt");
            _benefitIcon2stars_show = _benefitIcon2.FindById<ControlNode>("stars_show");
            _benefitIcon1stars_show = _benefitIcon1.FindById<ControlNode>("stars_show");
            _benefitIcon2rarity_show = _benefitIcon2.FindById<ControlNode>("rarity_show");
            _benefitIcon1rarity_show = _benefitIcon1.FindById<ControlNode>("rarity_show");
            // Base runs only after every field here is set.
            base.InitializeComponents();
        }

        #endregion
        #region Public Nested Types

        /// <summary>
        /// These strings are what SendEvent receives, so renaming one changes which event the
        /// scene's state machines see.
        /// </summary>
        public static class States
        {
            public const string TwoIcon = "twoIcon";
            public const string OneIcon = "oneIcon";
            public const string Chest = "chest";
            public const string Ticket = "ticket";
            public const string StatusPoint = "statusPoint";
            public const string TimeUnit = "timeUnit";
            public const string ExtraPick = "extraPick";
            public const string SkipMissionCard = "skipMissionCard";
            public const string ExtraKey = "extraKey";
            public const string Box = "box";
            public const string Bar = "bar";
            public const string Default = "default";
            /// <summary>
            /// C# identifiers cannot start with a digit, so the constants carry an N prefix while
            /// the sent strings keep the leading digit.
            /// </summary>
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
            public const string N1Rarity = "1_rarity";
            public const string N2Rarity = "2_rarity";
            public const string N3Rarity = "3_rarity";
            public const string N4Rarity = "4_rarity";
            public const string N5Rarity = "5_rarity";
        }
        #endregion
    }
}
