/*
 * Shows a challenge popup with a progress bar and counter, a countdown, a coin reward with an
 * optional chest and ticket package, one line per mission and a grid of 50 stars.
 * InitializeComponents binds the scene nodes by id, then OnInitialize copies the line slots and
 * builds lookup maps from reward data to state-machine events. InitContent must hand over the
 * tooltip controller and the pooled line and star controls before InitializeData runs, because
 * InitializeData reads them. Every visual variant is picked by sending a named event to a node's
 * state machine, and that event name matches a constant in States.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Ext.Layouts.V3;
using LinearLayout = Evtero.Ext.Layouts.V3.LinearLayout;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.CoinsFormating;
using Slots.Common.Navigation;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Timer;
using Slots.Common.Utils;
using Evtero;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    [SceneResource("ChallengesJuly4/ChallengesJuly4Popup/challengePopup@.object", SceneAspect.Both)]
    public class ChallengeJuly4Popup : PopupV3<bool>, IChallengeChasePopup
    {
        /// <summary>
        /// This static factory is shared by every popup instance and is passed to
        /// ChallengesHelper.GetRewardText when the coin reward text is built.
        /// </summary>
        public static readonly IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory = new NoShorteningCoinsFormatStrategyFactory();

        /// <summary>
        /// InitializeFlag picks the mission whose Value equals this number, and its checkerboard
        /// grid holds exactly this many star cells: 5 odd rows of 6 stars plus 4 even rows of 5
        /// stars, which is 30 + 20 = 50.
        /// </summary>
        public const int StarsNumber = 50;

        /// <summary>
        /// This is passed as the first argument of ToShortenedString when the ticket package's
        /// total value is formatted.
        /// </summary>
        private const int TicketsAmountDigits = 3;

        private const string CoinsFormat = "#.##";

        private ChallengeChaseTooltipController<ChallengeJuly4TooltipUiControl> _tooltipController;
        private List<ChallengeJuly4LineUiControl> _lineItems;
        private List<ChallengeJuly4StarUiControl> _starItems;
        private CountdownWrapper _countdownWrapper;
        /// <summary>
        /// InitStateMaps fills this with line0 to line6 in that order, so slot i receives the
        /// mission with the i-th smallest Value.
        /// </summary>
        private readonly List<ContainerNode> _listLine = new List<ContainerNode>();

        /// <summary>
        /// These maps turn a data value into the method that sends the matching state event. A
        /// value with no entry is skipped, so that node keeps whatever state it already shows.
        /// </summary>
        private Dictionary<int, Action> _rarityStates;
        private Dictionary<int, Action> _chestStates;
        private Dictionary<TicketType, Action> _ticketStates;

        private ChestInfo _chestInfo;
        private Package _ticketsInfo;

        /// <summary>
        /// These constants match the literal event names that the state methods below send to the
        /// scene's state machines.
        /// </summary>
        public static class States
        {
            public const string InProgress = "inProgress";
            public const string Complete = "complete";
            public const string Up = "up";
            public const string Init = "init";
            public const string Collectibles = "collectibles";
            public const string TicketsCollectibles = "ticketsCollectibles";
            public const string Tickets = "tickets";
            public const string Small = "small";
            public const string Medium = "medium";
            public const string Large = "large";
            public const string XL = "XL";
            public const string XXL = "XXL";
            public const string XXXL = "XXXL";
            public const string Chest0 = "chest0";
            public const string Chest1 = "chest1";
            public const string Chest2 = "chest2";
            public const string Chest3 = "chest3";
            public const string Chest4 = "chest4";
            public const string Chest5 = "chest5";
            public const string Chest6 = "chest6";
            public const string Rarity5 = "rarity5";
            public const string Rarity4 = "rarity4";
            public const string Rarity3 = "rarity3";
            public const string Rarity2 = "rarity2";
            public const string Rarity1 = "rarity1";
        }

        public ContainerNode TopPanelHolder
        {
            get { return null; }
        }

        protected ControlNode _rootStm;
        protected ContainerNode _line0;
        protected ContainerNode _line1;
        protected ContainerNode _line2;
        protected ContainerNode _line3;
        protected ContainerNode _line4;
        protected ContainerNode _line5;
        protected ContainerNode _line6;
        protected ControlNode _libertyDiscriptionTxtStates;
        protected ButtonNode _closeBtn;
        protected ContainerNode _starsHolder;
        protected ProgressBarNode _challengeProgress;
        protected ControlNode _topStringContainer;
        protected BitmapTextNode _timer;
        protected BitmapTextNode _progressIndicator;
        protected ButtonNode _info;
        protected ContainerNode _tooltipsPlaceholder;
        protected ContainerNode _coinsBalans;
        protected ButtonNode _ticketsBtn;
        protected ButtonNode _chestBtn;
        protected ContainerNode _chestPlaceholder;
        protected BitmapTextNode _coinsNumber;
        protected ControlNode _tickets;
        protected BitmapTextNode _ticketValueTxt;
        protected BitmapTextNode _ticketAmount;
        protected ControlNode _chest;
        protected ControlNode _rarity;

        public ChallengeJuly4Popup(ContainerNode root) : base(root)
        {
        }

        /// <summary>
        /// InitStateMaps copies the current values of the line fields, so those fields must already
        /// be bound when it runs; otherwise nulls end up in _listLine.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            InitStateMaps();
        }

        private void InitStateMaps()
        {
            _listLine.AddRange(new List<ContainerNode> {_line0, _line1, _line2, _line3, _line4, _line5, _line6});

            #region Rarity

            _rarityStates = new Dictionary<int, Action>
            {
                {1, Rarity_Rarity1},
                {2, Rarity_Rarity2},
                {3, Rarity_Rarity3},
                {4, Rarity_Rarity4},
                {5, Rarity_Rarity5}
            };

            #endregion

            #region Chest

            // Chest type ids 0 to 5 map to the states of the same number, while type id 9 maps to
            // chest6. Any other id leaves the chest node unchanged.
            _chestStates = new Dictionary<int, Action>
            {
                {0, Chest_Chest0},
                {1, Chest_Chest1},
                {2, Chest_Chest2},
                {3, Chest_Chest3},
                {4, Chest_Chest4},
                {5, Chest_Chest5},
                {9, Chest_Chest6}
            };

            #endregion

            #region Tickets

            _ticketStates = new Dictionary<TicketType, Action>
            {
                {TicketType.Small, Tickets_Small},
                {TicketType.Medium, Tickets_Medium},
                {TicketType.Large, Tickets_Large},
                {TicketType.XL, Tickets_XL},
                {TicketType.XXL, Tickets_XXL},
                {TicketType.XXXL, Tickets_XXXL}
            };

            #endregion
        }

        /// <summary>
        /// This only stores the references. The same controls are used later by InitializeData and
        /// disposed in Dispose.
        /// </summary>
        public void InitContent(ChallengeChaseTooltipController<ChallengeJuly4TooltipUiControl> tooltipController,
            List<ChallengeJuly4LineUiControl> lineItems,
            List<ChallengeJuly4StarUiControl> starItems)
        {
            _tooltipController = tooltipController;
            _lineItems = lineItems;
            _starItems = starItems;
        }

        /// <summary>
        /// This fills every view from one snapshot of the challenge. The chest and ticket arguments
        /// may be null, and a null value hides that reward variant by sending no event for it.
        /// </summary>
        public void InitializeData(ChallengeInfo challengeInfo, CountdownWrapper countdown, 
            ChestInfo chestInfo, Package ticketsInfo, 
            int progressGain, bool showCompleteAnimation)
        {
            _countdownWrapper = countdown;

            _chestInfo = chestInfo;
            _ticketsInfo = ticketsInfo;

            // Max is assigned before Value. The text shows raw counts, so 12 of 40 missions
            // renders as "12/40" through GetTextValue.
            _challengeProgress.Numeric.Max = challengeInfo.MissionsToComplete;
            _challengeProgress.Numeric.Value = challengeInfo.CompletedMissions;
            _progressIndicator.TextRenderer.Text =
                GetTextValue(challengeInfo.CompletedMissions) + "/" + GetTextValue(challengeInfo.MissionsToComplete);

            RenderReward(challengeInfo);

            // The countdown runs only while there is remaining time and the challenge is not
            // complete. Each tick writes the time with ":" separators, and the finish callback
            // clears the label.
            if (challengeInfo.DateRemaining.HasValue && !challengeInfo.IsCompleted)
            {
                _countdownWrapper.Initialize(
                    t => { _timer.TextRenderer.Text = ChallengesHelper.GetTimeText(t, ":"); },
                    challengeInfo.DateRemaining,
                    () => { _timer.TextRenderer.Text = string.Empty; });
            }
            else
            {
                _timer.TextRenderer.Text = string.Empty;
            }

            // A completed challenge switches the root and the description to their complete
            // states. It skips the mission lines and the star grid entirely, so _starItems stays
            // unused.
            if (challengeInfo.IsCompleted)
            {
                RootStm_Complete();
                LibertyDiscriptionTxtStates_Complete();
            }

            // The tooltip shows the ScoresData captured from this call's challengeInfo.
            _info.Clicked += () => { _tooltipController.Show(challengeInfo.ScoresData); };
            if (!challengeInfo.IsCompleted)
            {
                InitNotCompletedPart(challengeInfo, _lineItems);
                // First throws InvalidOperationException when no mission's Value equals
                // StarsNumber. Any challenge that is not complete therefore needs such a mission.
                InitializeFlag(challengeInfo.Mission.First(m => m.Value.IsDoubleEquals(StarsNumber)), _starItems);
            }
        }

        private void InitNotCompletedPart(ChallengeInfo challengeInfo, List<ChallengeJuly4LineUiControl> lineItems)
        {
            // The tooltip controller is anchored to the root node and the tooltip placeholder.
            // This happens only when the challenge is not complete.
            _tooltipController.Initialize(_rootStm, _tooltipsPlaceholder, true);

            // This is the second RenderReward call on this path, so the same reward state events
            // are sent again.
            RenderReward(challengeInfo);

            // Missions are sorted by ascending Value. For example, Values 50, 10, 25 become 10,
            // 25, 50 and go to line0, line1 and line2. Both lineItems and _listLine need at least
            // as many entries as there are missions.
            var items = challengeInfo.Mission.OrderBy(x => x.Value).ToList();

            for (var i = 0; i < items.Count; i++)
            {
                // Each line control receives its mission and its sorted index before its root is
                // attached to the matching line slot.
                lineItems[i].Initialize(items[i], i);
                _listLine[i].AddChild(lineItems[i].Root);
            }
        }

        private void RenderReward(ChallengeInfo challengeInfo)
        {
            var chestIsActive = _chestInfo != null;
            var ticketsIsActive = _ticketsInfo != null;

            // When both rewards are null, no event is sent and the top container keeps its current
            // state.
            SetContainerState(chestIsActive, ticketsIsActive);

            SetCollectiblesValue(_chestInfo);
            SetTicketsValue(_ticketsInfo);

            // The coin label always gets a "+ " prefix. The helper receives both the coin amount
            // and the LegacyPoint value from the reward.
            _coinsNumber.TextRenderer.Text = "+ " + ChallengesHelper.GetRewardText(CoinsFormatStrategyFactory,
                                                 challengeInfo.Reward.Coins, challengeInfo.Reward.LegacyPoint, true);
        }

        private void SetContainerState(bool chestIsActive, bool ticketsIsActive)
        {
            if (chestIsActive && ticketsIsActive)
            {
                TopStringContainer_TicketsCollectibles();
            }
            else if (chestIsActive)
            {
                TopStringContainer_Collectibles();
            }
            else if (ticketsIsActive)
            {
                TopStringContainer_Tickets();
            }
        }

        /// <summary>
        /// Rarity and chest type are resolved separately. For example, Rareness 3 and TypeId 9 send
        /// rarity3 and chest6, while Rareness 7 only sends the chest event.
        /// </summary>
        private void SetCollectiblesValue(ChestInfo chestInfo)
        {
            if (chestInfo == null) return;

            if (_rarityStates.ContainsKey(chestInfo.Rareness))
            {
                _rarityStates[chestInfo.Rareness]();
            }

            if (_chestStates.ContainsKey(chestInfo.TypeId))
            {
                _chestStates[chestInfo.TypeId]();
            }
        }

        private void SetTicketsValue(Package ticketsInfo)
        {
            if (ticketsInfo == null) return;

            // The value label and the quantity label are filled before the package style is
            // chosen. Quantity uses the plain ToString with no shortening.
            _ticketValueTxt.TextRenderer.Text =
                ticketsInfo.TotalValue.ToShortenedString(TicketsAmountDigits, 1, CoinsFormat);
            _ticketAmount.TextRenderer.Text = ticketsInfo.TotalQuantity.ToString();

            // PackageTypeId is cast straight to the enum. A number that has no TicketType entry in
            // the map falls through the lookup and leaves the ticket style unchanged.
            var ticketType = (TicketType)ticketsInfo.PackageTypeId;

            if (_ticketStates.ContainsKey(ticketType))
            {
                _ticketStates[ticketType]();
            }
        }

        /// <summary>
        /// This builds a 9-row by 11-column checkerboard. Cells where row plus column is even hold
        /// stars, and the rest are blank spacers, so the stars form a staggered pattern.
        /// </summary>
        private void InitializeFlag(ChallengeMission mission, List<ChallengeJuly4StarUiControl> starItems)
        {
            // GetNextStar is called once per star cell in grid order, which is 50 calls, and each
            // result decides whether that star is shown full or empty.
            var missionData = new Model.MissionDataProvider(mission);
            var lineLayout = new LinearLayout(Game, LinearLayout.Direction.Vertical);
            // The spacer size starts as a zero rectangle. Cell (1,1) has an even sum and is a
            // star, so the first star's bounds are copied before any spacer is created, and every
            // spacer then matches the star size.
            var rect = new Rectangle(0, 0, 0, 0);

            // This counter advances only on star cells, so it indexes starItems from 0 to 49.
            // starItems must hold at least 50 controls.
            var cuur = 0;
            for (var i = 1; i < 10; i++)
            {
                var colLayout = new LinearLayout(Game, LinearLayout.Direction.Horizontal);
                for (var j = 1; j < 12; j++)
                {
                    // The parity test alternates the pattern. Odd rows put stars in columns 1, 3,
                    // 5, 7, 9 and 11, and even rows put them in columns 2, 4, 6, 8 and 10.
                    if ((i + j) % 2 == 0)
                    {
                        if (missionData.GetNextStar().Completed)
                            starItems[cuur].IconsStatesContainer_StarFull();
                        else
                            starItems[cuur].IconsStatesContainer_StarEmpty();

                        if (rect.IsZero())
                            rect = starItems[cuur].Root.BoundingRect;
                        
                        colLayout.Add(starItems[cuur].Root);
                        cuur++;
                    }
                    else
                        colLayout.Add(new ContainerNode(Game) {BoundingRect = rect});
                }
                // Each row is laid out horizontally before it is added, and then the vertical
                // layout stacks the nine rows.
                colLayout.Layout();
                lineLayout.Add(colLayout);
            }

            lineLayout.Layout();

            _starsHolder.AddChild(lineLayout);
        }

        /// <summary>
        /// Non-zero values go through ToShortenedString with "#,0". Zero skips shortening and is
        /// written by string interpolation, so a progress of 0 of 40 reads "0/40".
        /// </summary>
        public static string GetTextValue(double value)
        {
            return !value.IsDoubleEquals(0) ? value.ToShortenedString(4, 1, "#,0") : $"{value}";
        }

        /// <summary>
        /// The tooltip controller is disposed directly, while the line and star lists use
        /// null-conditional calls and are skipped if InitContent never ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tooltipController.Dispose();
                _lineItems?.ForEach(t => t.Dispose());
                _starItems?.ForEach(t => t.Dispose());
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each state method below sends one fixed event name to one node's state machine. All
        /// visual variants of the popup are switched this way.
        /// </summary>
        public void RootStm_InProgress()
        {
            _rootStm.StateMachine.SendEvent("inProgress");
        }

        public void RootStm_Complete()
        {
            _rootStm.StateMachine.SendEvent("complete");
        }

        public void LibertyDiscriptionTxtStates_InProgress()
        {
            _libertyDiscriptionTxtStates.StateMachine.SendEvent("inProgress");
        }

        public void LibertyDiscriptionTxtStates_Complete()
        {
            _libertyDiscriptionTxtStates.StateMachine.SendEvent("complete");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        public void TopStringContainer_Init()
        {
            _topStringContainer.StateMachine.SendEvent("init");
        }

        public void TopStringContainer_Collectibles()
        {
            _topStringContainer.StateMachine.SendEvent("collectibles");
        }

        public void TopStringContainer_TicketsCollectibles()
        {
            _topStringContainer.StateMachine.SendEvent("ticketsCollectibles");
        }

        public void TopStringContainer_Tickets()
        {
            _topStringContainer.StateMachine.SendEvent("tickets");
        }

        public void TicketsBtn_Up()
        {
            _ticketsBtn.StateMachine.SendEvent("up");
        }

        public void Tickets_Small()
        {
            _tickets.StateMachine.SendEvent("small");
        }

        public void Tickets_Medium()
        {
            _tickets.StateMachine.SendEvent("medium");
        }

        public void Tickets_Large()
        {
            _tickets.StateMachine.SendEvent("large");
        }

        public void Tickets_XL()
        {
            _tickets.StateMachine.SendEvent("XL");
        }

        public void Tickets_XXL()
        {
            _tickets.StateMachine.SendEvent("XXL");
        }

        public void Tickets_XXXL()
        {
            _tickets.StateMachine.SendEvent("XXXL");
        }

        public void ChestBtn_Up()
        {
            _chestBtn.StateMachine.SendEvent("up");
        }

        public void Chest_Chest0()
        {
            _chest.StateMachine.SendEvent("chest0");
        }

        public void Chest_Chest1()
        {
            _chest.StateMachine.SendEvent("chest1");
        }

        public void Chest_Chest2()
        {
            _chest.StateMachine.SendEvent("chest2");
        }

        public void Chest_Chest3()
        {
            _chest.StateMachine.SendEvent("chest3");
        }

        public void Chest_Chest4()
        {
            _chest.StateMachine.SendEvent("chest4");
        }

        public void Chest_Chest5()
        {
            _chest.StateMachine.SendEvent("chest5");
        }

        public void Chest_Chest6()
        {
            _chest.StateMachine.SendEvent("chest6");
        }

        public void Rarity_Rarity5()
        {
            _rarity.StateMachine.SendEvent("rarity5");
        }

        public void Rarity_Rarity4()
        {
            _rarity.StateMachine.SendEvent("rarity4");
        }

        public void Rarity_Rarity3()
        {
            _rarity.StateMachine.SendEvent("rarity3");
        }

        public void Rarity_Rarity2()
        {
            _rarity.StateMachine.SendEvent("rarity2");
        }

        public void Rarity_Rarity1()
        {
            _rarity.StateMachine.SendEvent("rarity1");
        }

        public void Info_Up()
        {
            _info.StateMachine.SendEvent("up");
        }

        public event Action UpdateProgress;

        /// <summary>
        /// Nodes are resolved by id from their parent node, so each parent must be found before its
        /// children. topStringContainer comes before the coin, ticket and chest nodes, and the two
        /// buttons come before the nodes inside them. The base call runs after every field is
        /// bound.
        /// </summary>
        protected override void InitializeComponents()
        {
            _rootStm = _sceneObject.FindById<ControlNode>("RootStm");
            _line0 = _rootStm.FindById<ContainerNode>("line0");
            _line1 = _rootStm.FindById<ContainerNode>("line1");
            _line2 = _rootStm.FindById<ContainerNode>("line2");
            _line3 = _rootStm.FindById<ContainerNode>("line3");
            _line4 = _rootStm.FindById<ContainerNode>("line4");
            _line5 = _rootStm.FindById<ContainerNode>("line5");
            _line6 = _rootStm.FindById<ContainerNode>("line6");
            _libertyDiscriptionTxtStates = _rootStm.FindById<ControlNode>("libertyDiscriptionTxtStates");
            _closeBtn = _rootStm.FindById<ButtonNode>("CloseBtn");
            _starsHolder = _rootStm.FindById<ContainerNode>("starsHolder");
            _challengeProgress = _rootStm.FindById<ProgressBarNode>("ChallengeProgress");
            _topStringContainer = _rootStm.FindById<ControlNode>("topStringContainer");
            _timer = _rootStm.FindById<BitmapTextNode>("Timer");
            _progressIndicator = _rootStm.FindById<BitmapTextNode>("ProgressIndicator");
            _info = _rootStm.FindById<ButtonNode>("info");
            _tooltipsPlaceholder = _rootStm.FindById<ContainerNode>("tooltipsPlaceholder");
            _coinsBalans = _topStringContainer.FindById<ContainerNode>("CoinsBalans");
            _ticketsBtn = _topStringContainer.FindById<ButtonNode>("ticketsBtn");
            _chestBtn = _topStringContainer.FindById<ButtonNode>("chestBtn");
            _chestPlaceholder = _topStringContainer.FindById<ContainerNode>("chestPlaceholder");
            // The coin label is nested inside the coin container, and the ticket and chest detail
            // nodes are nested inside their buttons, so these lookups depend on the assignments
            // just above.
            _coinsNumber = _coinsBalans.FindById<BitmapTextNode>("CoinsNumber");
            _tickets = _ticketsBtn.FindById<ControlNode>("tickets");
            _ticketValueTxt = _ticketsBtn.FindById<BitmapTextNode>("ticketValueTxt");
            _ticketAmount = _ticketsBtn.FindById<BitmapTextNode>("ticketAmount");
            _chest = _chestBtn.FindById<ControlNode>("chest");
            _rarity = _chestBtn.FindById<ControlNode>("rarity");
            base.InitializeComponents();
        }
    }

    /// <summary>
    /// This is a single star cell of the popup's grid. InitializeFlag switches each one to full or
    /// empty and places it in a row layout.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengesJuly4Popup/star.object")]
    [NotUniquePerMoment(51)]
    public class ChallengeJuly4StarUiControl : UiControl
    {
        public static class States
        {
            public const string StarEmpty = "starEmpty";
            public const string StarFull = "starFull";
        }

        protected ControlNode _iconsStatesContainer;

        public ChallengeJuly4StarUiControl(AbstractNode root) : base(root)
        {
        }

        public void IconsStatesContainer_StarEmpty()
        {
            _iconsStatesContainer.StateMachine.SendEvent("starEmpty");
        }

        /// <summary>
        /// InitializeFlag sends this when the provider reports the current star as completed, and
        /// sends StarEmpty otherwise.
        /// </summary>
        public void IconsStatesContainer_StarFull()
        {
            _iconsStatesContainer.StateMachine.SendEvent("starFull");
        }

        /// <summary>
        /// The state container is found from the star's own scene object before the base
        /// initialization runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _iconsStatesContainer = _sceneObject.FindById<ControlNode>("iconsStatesContainer");
            base.InitializeComponents();
        }
    }
}
