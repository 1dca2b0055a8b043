/*
 * Fills a benefit tooltip for one benefit state through the visitor interface. Each Visit overload
 * awaits the injected factory for a matching icon control, switches the tooltipContentStates
 * machine to the matching layout, writes that layout's text nodes and places the icon into
 * iconHolder. Several text nodes (count, totalCount, chestName) are shared across layouts, so what
 * they show depends on which Visit ran. Some fills use a node's current scene text as a format
 * template, so InitializeComponents must have run first and each instance takes a single Visit.
 * The public helpers send single events to the content, stars and rarity machines.
 */
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;
using ZALVETIA.Common.UI.Model.BoostMode.Model;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Icons;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;

namespace ZALVETIA.Common.UserInterface.BenefitIcons
{
    [SceneResource("BenefitIcons/BenefitIcons/tooltipsContent.object")]
    [NotUniquePerMoment(6)]
    public class BenefitTooltipContentUiControl : UiControl, IBenefitIconsStateVisitor
    {
        /// <summary>
        /// Fixed numbers put into the hyper power hours and days templates; they do not come from
        /// the visited state.
        /// </summary>
        const int HpHoursValue = 2;
        const int HpDaysValue = 7;

        #region States
        /// <summary>
        /// Event names for the tooltipContentStates, stars and rarity state machines. The star and
        /// rarity names follow the number_stars and number_rarity pattern that the Visit overloads
        /// build from a rareness value.
        /// </summary>
        public static class States
        {
            public const string Chest = "chest";
            public const string Mgap = "mgap";
            public const string StatusPoints = "status_points";
            public const string HyperPower = "hyperPower";
            public const string Ticket = "ticket";
            public const string Boostmode = "boostmode";
            public const string TimeUnit1 = "timeUnit1";
            public const string TimeUnit2 = "timeUnit2";
            public const string ExtraPick = "extraPick";
            public const string SkipMissionCard = "skipMissionCard";
            public const string ExtraKey = "extraKey";
            public const string JokerChest = "jokerChest";
            public const string GoldJokerChest = "goldJokerChest";
            public const string StampCard = "stampCard";
            public const string Box = "box";
            public const string ExtraWheel = "extraWheel";
            public const string Bar = "bar";

            // Stars states
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";

            // Rarity states
            public const string N1Rarity = "1_rarity";
            public const string N2Rarity = "2_rarity";
            public const string N3Rarity = "3_rarity";
            public const string N4Rarity = "4_rarity";
            public const string N5Rarity = "5_rarity";
        }
        #endregion

        /// <summary>
        /// Supplies icon controls asynchronously from an icon type, a numeric subtype and a size;
        /// every Visit awaits it before it changes the layout.
        /// </summary>
        readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;

        /// <summary>
        /// Root of all tooltip layouts; every other node field is looked up beneath it.
        /// </summary>
        protected ControlNode _tooltipContentStates;
        protected ControlNode _stars;
        protected BitmapTextNode _count;
        protected BitmapTextNode _totalCount;
        protected ContainerNode _iconHolder;
        protected BitmapTextNode _chestName;
        protected BitmapTextNode _levelTxt;
        protected BitmapTextNode _rewardTxt;
        protected BitmapTextNode _statusTxt;
        protected BitmapTextNode _daysTxt;
        protected BitmapTextNode _hoursTxt;
        protected BitmapTextNode _boostDurationTxt;
        protected BitmapTextNode _extraPickTotalCount;
        protected BitmapTextNode _extraKeyTotalCount;
        protected ControlNode _rarity;
        protected BitmapTextNode _boxName;
        protected BitmapTextNode _barCount;

        public BenefitTooltipContentUiControl(AbstractNode root, IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(root)
        {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        /// <summary>
        /// Chest type ids 25 and 50 select the JokerChest and GoldJokerChest layouts and leave
        /// stars, counts and name untouched; any other id gets the Chest layout with those fields
        /// filled. The layout switch happens only after the icon await completes, and the icon is
        /// added last in every branch.
        /// </summary>
        public async void Visit(CollectiblesBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest, iconState.ChestInfo.ChestTypeId, BenefitIconUiControlSize.Default);

            if (iconState.ChestInfo.ChestTypeId == 25)
            {
                TooltipContentStates_JokerChest();
            }
            else if (iconState.ChestInfo.ChestTypeId == 50)
            {
                TooltipContentStates_GoldJokerChest();
            }
            else
            {
                TooltipContentStates_Chest();

                // Builds the star event from the rareness value: Rareness 3 sends a ParamEvent
                // carrying 3_stars, the same name as N3Stars. A rareness outside 1 to 5 produces a
                // name that is not listed in States.
                _stars.StateMachine.SendEvent(new ParamEvent<string>(string.Format("{0}_stars", iconState.ChestInfo.Rareness)));
                // The node's current scene text is the format template, so it needs a {0}
                // placeholder; with template x{0} and Count 4 the node shows x4. Once replaced,
                // the placeholder is gone, so a later format of the same node leaves a brace-free
                // text unchanged.
                _count.TextRenderer.Text = string.Format(_count.TextRenderer.Text, iconState.ChestInfo.Count);
                _totalCount.TextRenderer.Text = string.Format(_totalCount.TextRenderer.Text, iconState.ChestInfo.TotalCount);
                _chestName.TextRenderer.Text = iconState.ChestInfo.ChestName.ToUpper();
            }

            _iconHolder.AddChild(icon);
        }

        public async void Visit(CraftingBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.CraftingBox, iconState.BoxInfo.Type, BenefitIconUiControlSize.Default);
            // Only a BoxBenefitIconUiControl is switched to its tooltip location state; any other
            // control from the factory is added as returned.
            var boxIcon = icon as BoxBenefitIconUiControl;

            if (boxIcon != null) { boxIcon.LocationStates_BenefitIconsTooltip(); }

            TooltipContentStates_Box();

            // Same pattern as the stars: Rareness 2 sends 2_rarity to the rarity machine, and
            // count and totalCount are again filled from their scene templates.
            _rarity.StateMachine.SendEvent(new ParamEvent<string>(string.Format("{0}_rarity", iconState.BoxInfo.Rareness)));
            _count.TextRenderer.Text = string.Format(_count.TextRenderer.Text, iconState.BoxInfo.Count);
            _totalCount.TextRenderer.Text = string.Format(_totalCount.TextRenderer.Text, iconState.BoxInfo.TotalCount);
            _boxName.TextRenderer.Text = iconState.BoxInfo.BoxName.ToUpper();

            _iconHolder.AddChild(icon);
        }

        public async void Visit(DralevoBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.StatusPoints, 0, BenefitIconUiControlSize.Default);

            // This overload switches the layout with PostStateMachineEvent on the node, not
            // through StateMachine.SendEvent as the helper methods do.
            _tooltipContentStates.PostStateMachineEvent(States.StatusPoints);

            _iconHolder.AddChild(icon);

            _levelTxt.TextRenderer.Text = iconState.Level.ToString();
            // RewardText is scaled by 100 to give a percentage: a value of 0.25 shows +25%.
            _rewardTxt.TextRenderer.Text = string.Format("+{0}%", iconState.RewardText * 100);
            _statusTxt.TextRenderer.Text = iconState.Status;
        }

        public async void Visit(HpBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.HyperPower, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.HyperPower);

            _iconHolder.AddChild(icon);

            // Both texts are templates. The hours template receives 2, and the days template
            // receives 7 after a space is put in front of it, so a scene text of {0} days becomes
            // " 7 days".
            _hoursTxt.TextRenderer.Text = string.Format(_hoursTxt.TextRenderer.Text, HpHoursValue);
            _daysTxt.TextRenderer.Text = string.Format(" " + _daysTxt.TextRenderer.Text, HpDaysValue);
        }

        public async void Visit(MgapBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Mgap, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.Mgap);

            _iconHolder.AddChild(icon);
        }

        public async void Visit(TicketBenefitIconState iconState)
        {
            // The ticket's package type id is cast to int and passed as the icon subtype.
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Tickets, (int)iconState.TicketInfo.PackageTypeId, BenefitIconUiControlSize.Default);

            _iconHolder.AddChild(icon);
            _tooltipContentStates.PostStateMachineEvent(States.Ticket);

            _chestName.TextRenderer.Text = iconState.TicketName.ToUpper();
            // Here count and totalCount are overwritten outright rather than formatted, so the
            // ticket text does not depend on the scene templates.
            _count.TextRenderer.Text = iconState.TicketInfo.TotalValue.ToCommaSeparatedString();
            _totalCount.TextRenderer.Text = iconState.TicketInfo.TotalQuantity.ToShortenedString();
        }

        public async void Visit(BoostDurationBenefitIconState iconState)
        {
            // A Minor boost uses icon subtype 1 and layout timeUnit1, and a Major boost uses
            // subtype 2 and timeUnit2. Any other type throws before an icon is requested, so
            // nothing is added to iconHolder.
            UiControl icon = null;

            switch (iconState.BoostDurationType)
            {
                case EnergyBoostType.Minor:
                    icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.BoostDuration, 1, BenefitIconUiControlSize.Default);
                    _tooltipContentStates.PostStateMachineEvent(States.TimeUnit1);
                    break;
                case EnergyBoostType.Major:
                    icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.BoostDuration, 2, BenefitIconUiControlSize.Default);
                    _tooltipContentStates.PostStateMachineEvent(States.TimeUnit2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("BoostDurationType", iconState.BoostDurationType, null);
            }

            _iconHolder.AddChild(icon);

            // The duration is written with its default ToString and no added text.
            _boostDurationTxt.TextRenderer.Text = iconState.BoostDuration.Duration.ToString();
        }

        public async void Visit(BoostBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.BoostMode, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.Boostmode);

            _iconHolder.AddChild(icon);
        }

        public async void Visit(ExtraPicksBenefitIconState iconState)
        {
            UiControl icon = null;
            // The vault feature type picks both the icon type and which of two separate count
            // nodes receives PicksAmount; any other feature type throws and adds no icon.
            switch (iconState.VaultFeatureType)
            {
                case FeatureType.ExtraPicks:
                    icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.ExtraPicks, 0, BenefitIconUiControlSize.Default);
                    _tooltipContentStates.PostStateMachineEvent(States.ExtraPick);
                    _extraPickTotalCount.TextRenderer.Text = iconState.PicksAmount.ToCommaSeparatedString();
                    break;
                case FeatureType.ExtraKeys:
                    icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.ExtraKeys, 0, BenefitIconUiControlSize.Default);
                    _tooltipContentStates.PostStateMachineEvent(States.ExtraKey);
                    _extraKeyTotalCount.TextRenderer.Text = iconState.PicksAmount.ToCommaSeparatedString();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("VaultFeatureType", iconState.VaultFeatureType, null);
            }

            _iconHolder.AddChild(icon);
        }

        public async void Visit(ExtraWheelsBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.ExtraWheels, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.ExtraWheel);

            // Unlike the other fills, this writes totalCount through TextLineRenderer rather than
            // TextRenderer.
            _totalCount.TextLineRenderer.Text = iconState.PicksAmount.ToCommaSeparatedString();

            _iconHolder.AddChild(icon);
        }

        public async void Visit(SkipMIssionCardBenefitIconState iconState)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.SkipMissionCard, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.SkipMissionCard);

            _iconHolder.AddChild(icon);

            // SkipCardAmount replaces the count text directly, with no template.
            _count.TextRenderer.Text = iconState.SkipCardAmount.ToString();
        }

        public async void Visit(StampCardBenefitIconState state)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.StampCard, 0, BenefitIconUiControlSize.Default);

            _tooltipContentStates.PostStateMachineEvent(States.StampCard);

            _iconHolder.AddChild(icon);
        }

        public async void Visit(BarBenefitIconState state)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Bar, 0, BenefitIconUiControlSize.Default);
            _tooltipContentStates.PostStateMachineEvent(States.Bar);
            // An Amount of exactly 1 gives the singular Crown, and every other value, including 0
            // and 2, takes Crowns. The number itself is formatted by ToShortNotation with the
            // pattern 0.#.
            _barCount.TextRenderer.Text = state.Amount.ToShortNotation("0.#") + " Crown" + (state.Amount != 1 ? "s" : "");

            _iconHolder.AddChild(icon);
        }

        /// <summary>
        /// Each helper below sends one fixed event from States synchronously through SendEvent. The
        /// Visit overloads use these only for the chest, joker chest and box layouts; the other
        /// overloads post their events directly.
        /// </summary>
        public void TooltipContentStates_Chest()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Chest);
        }

        public void TooltipContentStates_Mgap()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Mgap);
        }

        public void TooltipContentStates_StatusPoints()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.StatusPoints);
        }

        public void TooltipContentStates_HyperPower()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.HyperPower);
        }

        public void TooltipContentStates_Ticket()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Ticket);
        }

        public void TooltipContentStates_Boostmode()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Boostmode);
        }

        public void TooltipContentStates_TimeUnit1()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.TimeUnit1);
        }

        public void TooltipContentStates_TimeUnit2()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.TimeUnit2);
        }

        public void TooltipContentStates_ExtraPick()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.ExtraPick);
        }

        public void TooltipContentStates_SkipMissionCard()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.SkipMissionCard);
        }

        public void TooltipContentStates_ExtraKey()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.ExtraKey);
        }

        public void TooltipContentStates_JokerChest()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.JokerChest);
        }

        public void TooltipContentStates_GoldJokerChest()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.GoldJokerChest);
        }

        public void TooltipContentStates_StampCard()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.StampCard);
        }

        public void TooltipContentStates_Box()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Box);
        }

        public void TooltipContentStates_ExtraWheel()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.ExtraWheel);
        }

        public void TooltipContentStates_Bar()
        {
            _tooltipContentStates.StateMachine.SendEvent(States.Bar);
        }

        /// <summary>
        /// The star helpers send the name as a plain string, while the collectibles Visit wraps the
        /// same name in a ParamEvent&lt;string&gt;.
        /// </summary>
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

        public void Rarity_1Rarity()
        {
            _rarity.StateMachine.SendEvent(States.N1Rarity);
        }

        public void Rarity_2Rarity()
        {
            _rarity.StateMachine.SendEvent(States.N2Rarity);
        }

        public void Rarity_3Rarity()
        {
            _rarity.StateMachine.SendEvent(States.N3Rarity);
        }

        public void Rarity_4Rarity()
        {
            _rarity.StateMachine.SendEvent(States.N4Rarity);
        }

        public void Rarity_5Rarity()
        {
            _rarity.StateMachine.SendEvent(States.N5Rarity);
        }

        protected override void InitializeComponents()
        {
            // Every other node is searched under tooltipContentStates, so it is resolved first;
            // the base step runs after all fields are set.
            _tooltipContentStates = _sceneObject.FindById<ControlNode>("tooltipContentStates");
            _stars = _tooltipContentStates.FindById<ControlNode>("stars");
            _count = _tooltipContentStates.FindById<BitmapTextNode>("count");
            _totalCount = _tooltipContentStates.FindById<BitmapTextNode>("totalCount");
            _iconHolder = _tooltipContentStates.FindById<ContainerNode>("iconHolder");
            _chestName = _tooltipContentStates.FindById<BitmapTextNode>("chestName");
            _levelTxt = _tooltipContentStates.FindById<BitmapTextNode>("levelTxt");
            _rewardTxt = _tooltipContentStates.FindById<BitmapTextNode>("rewardTxt");
            _statusTxt = _tooltipContentStates.FindById<BitmapTextNode>("statusTxt");
            _daysTxt = _tooltipContentStates.FindById<BitmapTextNode>("daysTxt");
            _hoursTxt = _tooltipContentStates.FindById<BitmapTextNode>("hoursTxt");
            _boostDurationTxt = _tooltipContentStates.FindById<BitmapTextNode>("boostDurationTxt");
            _extraPickTotalCount = _tooltipContentStates.FindById<BitmapTextNode>("extraPickTotalCount");
            _extraKeyTotalCount = _tooltipContentStates.FindById<BitmapTextNode>("extraKeyTotalCount");
            _rarity = _tooltipContentStates.FindById<ControlNode>("rarity");
            _boxName = _tooltipContentStates.FindById<BitmapTextNode>("boxName");
            _barCount = _tooltipContentStates.FindById<BitmapTextNode>("barCount");

            base.InitializeComponents();
        }
    }
}
