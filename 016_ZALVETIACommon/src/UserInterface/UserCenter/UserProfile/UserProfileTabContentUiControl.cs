/*
 * Drives the user profile tab: it finds named nodes in the loaded scene object, forwards button
 * clicks as public events, and turns profile data into text and state-machine events on those
 * nodes. The node fields are filled by InitializeComponents and must be set before InitializeData
 * uses them. InitializeData builds the badge scroll wrapper, page navigator, medal views and four
 * statistic slots from those nodes, and attaches the click handlers. After that, SetHighlights,
 * SetShowroomState and the label setters write into the nodes, while MedalsContainerView switches
 * the content area between loader, content and no-communication states through callbacks handed to
 * it. Dispose releases the scroll wrapper and the badge pages given to InitializeData.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.Model.Utils;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// The attribute ties the class to the scene resource path and the 16x9 aspect given as its
    /// arguments.
    /// </summary>
    [SceneResource("UserProfile/CenterTab/UserCenter.object", SceneAspect._16x9)]
    
    public class UserProfileTabContentUiControl : UiControl, IUserProfileTabContent
    {
        /// <summary>
        /// Placed in front of the shortened amount in ShowCoinsReward.
        /// </summary>
        private const string CoinSymbol = "@";

        /// <summary>
        /// Set by InitializeData. This control disposes each page in Dispose, so callers should not
        /// dispose them too.
        /// </summary>
        private IReadOnlyList<BadgesPage> _badgesPages;

        private UserProfileBadgesScrollWrapper _scrollWrapper;
        /// <summary>
        /// Starts as an empty list so that SetHighlights before InitializeData asks the provider
        /// for zero highlights and its loop does nothing.
        /// </summary>
        private List<StatisticView> _statisticsViews = new List<StatisticView>();

        /// <summary>
        /// Stays null until InitializeData has run.
        /// </summary>
        public UserMedalsContainerView MedalsContainerView { get; private set; }

        /// <summary>
        /// Written by SetShowroomState and read later, inside the content callback given to
        /// MedalsContainerView.
        /// </summary>
        private bool _isShowroomEnabled;

        public UserProfileTabContentUiControl(ContainerNode root) 
            : base(root)
        { }

        /// <summary>
        /// Reads the node fields set by InitializeComponents, so that must have run first.
        /// badgesPages needs at least one page, because the navigator is sized from element 0. Each
        /// call attaches another handler to every button, so a second call would raise each event
        /// twice per click.
        /// </summary>
        public void InitializeData(IReadOnlyList<BadgesPage> badgesPages)
        {
            _badgesPages = badgesPages;

            // Slot i wraps stats container i with its value and days texts. SetHighlights fills
            // the slots in this order.
            _statisticsViews = new List<StatisticView>
            {
                new StatisticView(_stats0, _stats0statsValueTxt, _stats0pastDaysTxt),
                new StatisticView(_stats1, _stats1statsValueTxt, _stats1pastDaysTxt),
                new StatisticView(_stats2, _stats2statsValueTxt, _stats2pastDaysTxt),
                new StatisticView(_stats3, _stats3statsValueTxt, _stats3pastDaysTxt),
            };

            // The content width is the sum of all page widths, with height 0. For example, three
            // pages 400 wide give a 1200-wide content size.
            _scrollWrapper = new UserProfileBadgesScrollWrapper(_badgesPages,
                                                                _badgesHolders,
                                                                Game,
                                                                new Size(_badgesPages.Sum(x => x.BoundingRect.Size().Width), 0), this);

            // The navigator gets the first page's size as its page size, so pages of unequal width
            // would not line up with its steps. It is kept only by the next/previous click
            // handlers below.
            var scrollMoveNavigator = new ScrollPagesMoveNavigatorV3(this, _scrollWrapper.ScrollArea, _badgesPages[0].BoundingRect.Size(), ScrollMoveType.One);

            // The last two arguments are the writers that switch the medal text between its
            // first-medal and next-medal states.
            var legacyMedalView = new UserLegacyMedalView(_legacyMedalProgress, 
                                                          _legacyMedalValueTxt, 
                                                          _legacyMedalProgressValueTxt, 
                                                          _medalsHolder, 
                                                          MedalTxt_FirstMedal, 
                                                          MedalTxt_NextMedal);

            // The callbacks are passed in a fixed order: loader, content with the showroom step,
            // no communication, plain content, coin reward. Swapping any two would show the wrong
            // state.
            MedalsContainerView = new UserMedalsContainerView(legacyMedalView,
                                                              _scrollWrapper,
                                                              new[] { _holderMedal, _holderBadges },
                                                              ContentStates_Loader,
                                                              () =>
                                                              {
                                                                  // Only this callback moves the showroom from the
                                                                  // loading state that SetShowroomState(true) set to
                                                                  // enabled. The plain content callback passed two
                                                                  // arguments later leaves it in loading.
                                                                  ContentStates_Content();
                                                                  if (_isShowroomEnabled)
                                                                  {
                                                                      ShowroomFeature_Enable();
                                                                  }
                                                              },
                                                              ContentStates_NoCommunication,
                                                              ContentStates_Content,
                                                              ShowCoinsReward);

            // The null-conditional invoke lets a click pass harmlessly when no one has subscribed.
            _dralevoMod.Clicked += () => DralevoClicked?.Invoke();
            // Both support buttons raise the same CustomerSupportClicked event.
            _supportBtn.Clicked += () => CustomerSupportClicked?.Invoke();
            _supportBtnOld.Clicked += () => CustomerSupportClicked?.Invoke();
            _editMyInfoBtn.Clicked += () => EditClicked?.Invoke();
            _showroomBtn.Clicked += () => ShowroomClicked?.Invoke();
            _fbConnectBtn.Clicked += () => FbConnectClicked?.Invoke();
            // Next and previous move the badge pages through the navigator. SetNextBtnVisible,
            // SetPrevBtnVisible and SetPage update their look separately.
            _nextBtn.Clicked += () => scrollMoveNavigator.GoToNext();
            _prevtBtn.Clicked += () => scrollMoveNavigator.GoToPrevious();
            _progressBarBtn.Clicked += () => MedalInfoClicked?.Invoke();
        }

        /// <summary>
        /// Called by MedalsContainerView with the reward amount. It writes the text before
        /// switching the coin reward node to its show state.
        /// </summary>
        private void ShowCoinsReward(double coinsReward)
        {
            // Uses the format "#.##" here, while statistic values use "#,0".
            _coinRewardTxt.TextRenderer.Text = CoinSymbol + coinsReward.ToShortenedString(4, 1, "#.##");

            CoinReward_Show();
        }

        /// <summary>
        /// Fills up to four statistic slots from the provider, or shows the no-stats state when it
        /// returns nothing.
        /// </summary>
        public void SetHighlights(IUserProfileStatisticsProvider statisticsProvider)
        {
            // The ids of stats0's child states are offered as the possible statistics. The other
            // three containers are assumed to use the same ids, since one list serves all four
            // slots.
            var statsIds = _stats0.StateMachine.Children.Select(s => s.Id).ToList();
            // Asks for at most as many highlights as there are slots, which is 4 after
            // InitializeData.
            var stats = statisticsProvider.GetHighlights(statsIds, _statisticsViews.Count);

            if (stats.Count > 0)
            {
                StatsArea_ShowStats();

                // The loop runs over the slots, not the results, so results past the fourth are
                // ignored. For example, with 2 results, slots 0 and 1 are filled and slots 2 and 3
                // are reset by SetEmpty.
                for (int i = 0; i < _statisticsViews.Count; i++)
                {
                    if (i < stats.Count)
                    {
                        // The value is shortened with the "#,0" format. Days are passed through as
                        // given.
                        _statisticsViews[i].Initialize(stats[i].State,  
                                                       stats[i].Value.ToShortenedString(4, 1, "#,0"), 
                                                       stats[i].Days);
                    }
                    else
                    {
                        _statisticsViews[i].SetEmpty();
                    }
                }
            }
            else
            {
                StatsArea_NoStats();
            }
        }

        /// <summary>
        /// Enabling sends the showroom to its loading state only. Its enabled state comes later
        /// from the content callback set up in InitializeData.
        /// </summary>
        public void SetShowroomState(bool isEnabled)
        {
            _isShowroomEnabled = isEnabled;
            if (_isShowroomEnabled)
            {
                ShowroomFeature_Loading();
                NavigationsContainer_Hide();
                // While the showroom is on, badge paging is blocked: the navigation is hidden and
                // scrolling is disabled. Disabling the showroom restores both.
                // Requires InitializeData to have run first, since _scrollWrapper is created
                // there.
                _scrollWrapper.ScrollArea.Disabled = true;
            }
            else
            {
                ShowroomFeature_Disable();
                NavigationsContainer_Show();
                // The null check lets this branch run before InitializeData has created the
                // wrapper. The enabling branch has no such check.
                if (_scrollWrapper != null)
                {
                    _scrollWrapper.ScrollArea.Disabled = false;
                }
            }
        }

        /// <summary>
        /// Sends the "up" state when true and the "dis" state when false; nothing else about the
        /// button changes.
        /// </summary>
        public void SetNextBtnVisible(bool isVisible)
        {
            if (isVisible)
            {
                NextBtn_Up();
            }
            else
            {
                NextBtn_Dis();
            }
        }

        public void SetPrevBtnVisible(bool isVisible)
        {
            if (isVisible)
            {
                PrevtBtn_Up();
            }
            else
            {
                PrevtBtn_Dis();
            }
        }

        /// <summary>
        /// Only pages 0 and 1 have states; any other number leaves the page indicator as it was.
        /// </summary>
        public void SetPage(int pageNumber)
        {
            switch (pageNumber)
            {
                case 0:
                    Pages_Page0();
                    break;
                case 1:
                    Pages_Page1();
                    break;
            }
        }

        /// <summary>
        /// Write-only: the string is posted straight to the button's state machine as an event
        /// name. The DralevoMod_ writers below send fixed names instead.
        /// </summary>
        public string DralevoState
        {
            set { _dralevoMod.PostStateMachineEvent(value); }
        }

        /// <summary>
        /// The label setters are write-only and replace the whole text of their node.
        /// </summary>
        public string FriendsCountLabel
        {
            set { _friendsCountTxt.TextRenderer.Text = value; }
        }

        public string RegistrationDateLabel
        {
            set { _memberSinceTxt.TextRenderer.Text = value; }
        }

        public string UserNameLabel
        {
            set { _userName.TextRenderer.Text = value; }
        }

        /// <summary>
        /// Raised by the click handlers attached in InitializeData. None of these events fire
        /// before that call.
        /// </summary>
        public event System.Action DralevoClicked;

        public event System.Action CustomerSupportClicked;

        public event System.Action EditClicked;

        public event System.Action ShowroomClicked;

        public event System.Action FbConnectClicked;

        public event System.Action MedalInfoClicked;

        /// <summary>
        /// The control is itself the container node it exposes.
        /// </summary>
        public ContainerNode ContainerNode => this;

        #region States

        /// <summary>
        /// Every name here is sent as a state-machine event by the writer methods, so each must
        /// match a state id in the scene object. A misspelled value fails only when its writer is
        /// called.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
            public const string Bronze = "bronze";
            public const string Silver = "silver";
            public const string Gold = "gold";
            public const string Platinum = "platinum";
            public const string Diamond = "diamond";
            public const string RoyalDiamond = "royal_diamond";
            public const string BlackDiamond = "black_diamond";
            public const string Empty = "empty";
            public const string Count = "count";
            public const string Connect = "connect";
            public const string Disable = "disable";
            public const string Enable = "enable";
            public const string Loading = "loading";
            public const string Dis = "dis";
            public const string NoStats = "no_stats";
            public const string ShowStats =  "show_stats";
            public const string Init = "init";
            public const string TotalSuperBonusForDays = "totalSuperBonusForDays";
            public const string TotalHourlyBonusForDays = "totalHourlyBonusForDays";
            public const string ActiveDaysForDays = "activeDaysForDays";
            public const string MaxSpinWinForDays = "maxSpinWinForDays";
            public const string JackpotWinTotalForDays = "jackpotWinTotalForDays";
            public const string SentGiftCountForDays = "sentGiftCountForDays";
            public const string CollectedGiftCountForDays = "collectedGiftCountForDays";
            public const string ContestWinnerTotalForDays = "contestWinnerTotalForDays";
            public const string SpinsPerMachines = "spins_per_machines";
            public const string Loader = "loader";
            public const string Content = "content";
            public const string NoCommunication = "no_communication";
            public const string FirstMedal = "FirstMedal";
            public const string NextMedal = "NextMedal";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Page0 = "page0";
            public const string Page1 = "page1";
            public const string Default = "default";
        }

        #endregion

        /// <summary>
        /// Sets both input and look: when false the button stops accepting touches and shows its
        /// "dis" state, and when true it does the reverse.
        /// </summary>
        public bool IsEditEnabled
        {
            set
            {
                _editMyInfoBtn.AcceptTouch = value;
                if (value)
                {
                    EditMyInfoBtn_Up();
                }
                else
                {
                    EditMyInfoBtn_Dis();
                }
            }
        }

        /// <summary>
        /// true selects the connect state of the area holding the friends count, and false selects
        /// the count state.
        /// </summary>
        public bool IsStandaloneMode
        {
            set
            {
                if (value)
                {
                    FacebookArea_Connect();
                }
                else
                {
                    FacebookArea_Count();
                }
            }
        }

        /// <summary>
        /// Exposes the tooltip node found under the progress bar, so callers can place content in
        /// it.
        /// </summary>
        public ContainerNode MedalTooltip => _tooltipContainer;

        /// <summary>
        /// Expects InitializeData to have run, since _scrollWrapper and _badgesPages are only set
        /// there. The holder's children are cleared before the pages are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scrollWrapper.Dispose();
                _badgesHolders.RemoveAllChildren();
                foreach (var b in _badgesPages)
                {
                    b.Dispose();
                }
            }

            // Called in both the disposing and finalizing paths, as the dispose pattern requires.
            base.Dispose(disposing);
        }

        #region State machine writers

        /// <summary>
        /// Each writer sends one fixed event from States to one node's state machine, with no
        /// checks. Calls before InitializeComponents would hit null fields.
        /// </summary>
        public void DralevoMod_Up() => _dralevoMod.StateMachine.SendEvent(States.Up);
        public void DralevoMod_Bronze() => _dralevoMod.StateMachine.SendEvent(States.Bronze);
        public void DralevoMod_Silver() => _dralevoMod.StateMachine.SendEvent(States.Silver);
        public void DralevoMod_Gold() => _dralevoMod.StateMachine.SendEvent(States.Gold);
        public void DralevoMod_Platinum() => _dralevoMod.StateMachine.SendEvent(States.Platinum);
        public void DralevoMod_Diamond() => _dralevoMod.StateMachine.SendEvent(States.Diamond);
        public void DralevoMod_RoyalDiamond() => _dralevoMod.StateMachine.SendEvent(States.RoyalDiamond);
        public void DralevoMod_BlackDiamond() => _dralevoMod.StateMachine.SendEvent(States.BlackDiamond);
        public void DralevoMod_Empty() => _dralevoMod.StateMachine.SendEvent(States.Empty);
        public void FacebookArea_Count() => _facebookArea.StateMachine.SendEvent(States.Count);
        public void FacebookArea_Connect() => _facebookArea.StateMachine.SendEvent(States.Connect);
        public void FbConnectBtn_Up() => _fbConnectBtn.StateMachine.SendEvent(States.Up);
        public void ShowroomFeature_Disable() => _showroomFeature.StateMachine.SendEvent(States.Disable);
        public void ShowroomFeature_Enable() => _showroomFeature.StateMachine.SendEvent(States.Enable);
        public void ShowroomFeature_Loading() => _showroomFeature.StateMachine.SendEvent(States.Loading);
        public void SupportBtnOld_Up() => _supportBtnOld.StateMachine.SendEvent(States.Up);
        public void ShowroomBtn_Up() => _showroomBtn.StateMachine.SendEvent(States.Up);

        public void ShowroomBtn_Dis() => _showroomBtn.StateMachine.SendEvent(States.Dis);
        public void SupportBtn_Up() => _supportBtn.StateMachine.SendEvent(States.Up);
        public void EditMyInfoBtn_Up() => _editMyInfoBtn.StateMachine.SendEvent(States.Up);
        public void EditMyInfoBtn_Dis() => _editMyInfoBtn.StateMachine.SendEvent(States.Dis);
        public void StatsArea_NoStats() => _statsArea.StateMachine.SendEvent(States.NoStats);
        public void StatsArea_ShowStats() => _statsArea.StateMachine.SendEvent(States.ShowStats);
        public void Stats0_Init() => _stats0.StateMachine.SendEvent(States.Init);
        public void Stats0_TotalSuperBonusForDays() => _stats0.StateMachine.SendEvent(States.TotalSuperBonusForDays);
        public void Stats0_TotalHourlyBonusForDays() => _stats0.StateMachine.SendEvent(States.TotalHourlyBonusForDays);
        public void Stats0_ActiveDaysForDays() => _stats0.StateMachine.SendEvent(States.ActiveDaysForDays);
        public void Stats0_MaxSpinWinForDays() => _stats0.StateMachine.SendEvent(States.MaxSpinWinForDays);
        public void Stats0_JackpotWinTotalForDays() => _stats0.StateMachine.SendEvent(States.JackpotWinTotalForDays);
        public void Stats0_SentGiftCountForDays() => _stats0.StateMachine.SendEvent(States.SentGiftCountForDays);
        public void Stats0_CollectedGiftCountForDays() => _stats0.StateMachine.SendEvent(States.CollectedGiftCountForDays);
        public void Stats0_ContestWinnerTotalForDays() => _stats0.StateMachine.SendEvent(States.ContestWinnerTotalForDays);
        public void Stats0_SpinsPerMachines() => _stats0.StateMachine.SendEvent(States.SpinsPerMachines);
        public void Stats1_Init() => _stats1.StateMachine.SendEvent(States.Init);
        public void Stats1_TotalSuperBonusForDays() => _stats1.StateMachine.SendEvent(States.TotalSuperBonusForDays);
        public void Stats1_TotalHourlyBonusForDays() => _stats1.StateMachine.SendEvent(States.TotalHourlyBonusForDays);
        public void Stats1_ActiveDaysForDays() => _stats1.StateMachine.SendEvent(States.ActiveDaysForDays);
        public void Stats1_MaxSpinWinForDays() => _stats1.StateMachine.SendEvent(States.MaxSpinWinForDays);
        public void Stats1_JackpotWinTotalForDays() => _stats1.StateMachine.SendEvent(States.JackpotWinTotalForDays);
        public void Stats1_SentGiftCountForDays() => _stats1.StateMachine.SendEvent(States.SentGiftCountForDays);
        public void Stats1_CollectedGiftCountForDays() => _stats1.StateMachine.SendEvent(States.CollectedGiftCountForDays);
        public void Stats1_ContestWinnerTotalForDays() => _stats1.StateMachine.SendEvent(States.ContestWinnerTotalForDays);
        public void Stats1_SpinsPerMachines() => _stats1.StateMachine.SendEvent(States.SpinsPerMachines);
        public void Stats2_Init() => _stats2.StateMachine.SendEvent(States.Init);
        public void Stats2_TotalSuperBonusForDays() => _stats2.StateMachine.SendEvent(States.TotalSuperBonusForDays);
        public void Stats2_TotalHourlyBonusForDays() => _stats2.StateMachine.SendEvent(States.TotalHourlyBonusForDays);
        public void Stats2_ActiveDaysForDays() => _stats2.StateMachine.SendEvent(States.ActiveDaysForDays);
        public void Stats2_MaxSpinWinForDays() => _stats2.StateMachine.SendEvent(States.MaxSpinWinForDays);
        public void Stats2_JackpotWinTotalForDays() => _stats2.StateMachine.SendEvent(States.JackpotWinTotalForDays);
        public void Stats2_SentGiftCountForDays() => _stats2.StateMachine.SendEvent(States.SentGiftCountForDays);
        public void Stats2_CollectedGiftCountForDays() => _stats2.StateMachine.SendEvent(States.CollectedGiftCountForDays);
        public void Stats2_ContestWinnerTotalForDays() => _stats2.StateMachine.SendEvent(States.ContestWinnerTotalForDays);
        public void Stats2_SpinsPerMachines() => _stats2.StateMachine.SendEvent(States.SpinsPerMachines);
        public void Stats3_Init() => _stats3.StateMachine.SendEvent(States.Init);
        public void Stats3_TotalSuperBonusForDays() => _stats3.StateMachine.SendEvent(States.TotalSuperBonusForDays);
        public void Stats3_TotalHourlyBonusForDays() => _stats3.StateMachine.SendEvent(States.TotalHourlyBonusForDays);
        public void Stats3_ActiveDaysForDays() => _stats3.StateMachine.SendEvent(States.ActiveDaysForDays);
        public void Stats3_MaxSpinWinForDays() => _stats3.StateMachine.SendEvent(States.MaxSpinWinForDays);
        public void Stats3_JackpotWinTotalForDays() => _stats3.StateMachine.SendEvent(States.JackpotWinTotalForDays);
        public void Stats3_SentGiftCountForDays() => _stats3.StateMachine.SendEvent(States.SentGiftCountForDays);
        public void Stats3_CollectedGiftCountForDays() => _stats3.StateMachine.SendEvent(States.CollectedGiftCountForDays);
        public void Stats3_ContestWinnerTotalForDays() => _stats3.StateMachine.SendEvent(States.ContestWinnerTotalForDays);
        public void Stats3_SpinsPerMachines() => _stats3.StateMachine.SendEvent(States.SpinsPerMachines);
        /// <summary>
        /// MedalsContainerView receives the three content-state writers as its loader,
        /// no-communication and content callbacks.
        /// </summary>
        public void ContentStates_Loader() => _contentStates.StateMachine.SendEvent(States.Loader);
        public void ContentStates_Content() => _contentStates.StateMachine.SendEvent(States.Content);
        public void ContentStates_NoCommunication() => _contentStates.StateMachine.SendEvent(States.NoCommunication);
        public void MedalTxt_FirstMedal() => _medalTxt.StateMachine.SendEvent(States.FirstMedal);
        public void MedalTxt_NextMedal() => _medalTxt.StateMachine.SendEvent(States.NextMedal);
        public void ProgressBarBtn_Up() => _progressBarBtn.StateMachine.SendEvent(States.Up);
        public void ProgressBarBtn_Dis() => _progressBarBtn.StateMachine.SendEvent(States.Dis);
        public void NavigationsContainer_Show() => _navigationsContainer.StateMachine.SendEvent(States.Show);
        public void NavigationsContainer_Hide() => _navigationsContainer.StateMachine.SendEvent(States.Hide);
        public void PrevtBtn_Up() => _prevtBtn.StateMachine.SendEvent(States.Up);
        public void PrevtBtn_Dis() => _prevtBtn.StateMachine.SendEvent(States.Dis);
        public void NextBtn_Up() => _nextBtn.StateMachine.SendEvent(States.Up);
        public void NextBtn_Dis() => _nextBtn.StateMachine.SendEvent(States.Dis);
        public void Pages_Page0() => _pages.StateMachine.SendEvent(States.Page0);
        public void Pages_Page1() => _pages.StateMachine.SendEvent(States.Page1);
        public void CoinReward_Default() => _coinReward.StateMachine.SendEvent(States.Default);
        public void CoinReward_Show() => _coinReward.StateMachine.SendEvent(States.Show);
        #endregion

        #region Components initialization

        /// <summary>
        /// Initializes reference fields pointing to components.
        /// </summary>
        protected override void InitializeComponents()
        {
            // Setting up link to background object.
            _background = _sceneObject.FindById<ControlNode>("Background");
            // Top-level nodes are looked up in the scene object first, because later lookups
            // search inside them.
            _dralevoMod = _sceneObject.FindById<ButtonNode>("dralevoMod");
            _facebookArea = _sceneObject.FindById<ControlNode>("facebookArea");
            _memberSinceTxt = _sceneObject.FindById<BitmapTextNode>("MemberSinceTxt");
            _showroomFeature = _sceneObject.FindById<ControlNode>("ShowroomFeature");
            _editMyInfoBtn = _sceneObject.FindById<ButtonNode>("editMyInfoBtn");
            _statsArea = _sceneObject.FindById<ControlNode>("statsArea");
            _userName = _sceneObject.FindById<BitmapTextNode>("userName");
            _contentStates = _sceneObject.FindById<ControlNode>("ContentStates");
            _coinReward = _sceneObject.FindById<ControlNode>("coinReward");
            // From here on, lookups are scoped to a parent node, so each parent must already be
            // assigned above.
            _friendsCountTxt = _facebookArea.FindById<BitmapTextNode>("friendsCountTxt");
            _fbConnectBtn = _facebookArea.FindById<ButtonNode>("fbConnectBtn");
            _supportBtnOld = _showroomFeature.FindById<ButtonNode>("supportBtnOld");
            _showroomBtn = _showroomFeature.FindById<ButtonNode>("ShowroomBtn");
            _supportBtn = _showroomFeature.FindById<ButtonNode>("supportBtn");
            _stats0 = _statsArea.FindById<ControlNode>("stats0");
            _stats1 = _statsArea.FindById<ControlNode>("stats1");
            _stats2 = _statsArea.FindById<ControlNode>("stats2");
            _stats3 = _statsArea.FindById<ControlNode>("stats3");
            _holderMedal = _contentStates.FindById<ContainerNode>("HolderMedal");
            _holderBadges = _contentStates.FindById<ContainerNode>("HolderBadges");
            _badgesHolders = _contentStates.FindById<WidgetNode>("BadgesHolders");
            _legacyMedal = _contentStates.FindById<ContainerNode>("legacyMedal");
            _navigationsContainer = _contentStates.FindById<ControlNode>("NavigationsContainer");
            _coinRewardTxt = _coinReward.FindById<BitmapTextNode>("coinRewardTxt");
            _medalTxt = _legacyMedal.FindById<ControlNode>("MedalTxt");
            _legacyMedalProgress = _legacyMedal.FindById<ProgressBarNode>("legacyMedalProgress");
            _medalsHolder = _legacyMedal.FindById<ContainerNode>("MedalsHolder");
            _legacyMedalValueTxt = _legacyMedal.FindById<BitmapTextNode>("legacyMedalValueTxt");
            _prevtBtn = _navigationsContainer.FindById<ButtonNode>("prevtBtn");
            _nextBtn = _navigationsContainer.FindById<ButtonNode>("nextBtn");
            _pages = _navigationsContainer.FindById<ControlNode>("pages");
            // All four stats containers hold children with the same ids, so each lookup is scoped
            // to its own container to tell them apart.
            _stats0statsValueTxt = _stats0.FindById<BitmapTextNode>("statsValueTxt");
            _stats1statsValueTxt = _stats1.FindById<BitmapTextNode>("statsValueTxt");
            _stats2statsValueTxt = _stats2.FindById<BitmapTextNode>("statsValueTxt");
            _stats3statsValueTxt = _stats3.FindById<BitmapTextNode>("statsValueTxt");
            _stats0pastDaysTxt = _stats0.FindById<BitmapTextNode>("pastDaysTxt");
            _stats1pastDaysTxt = _stats1.FindById<BitmapTextNode>("pastDaysTxt");
            _stats2pastDaysTxt = _stats2.FindById<BitmapTextNode>("pastDaysTxt");
            _stats3pastDaysTxt = _stats3.FindById<BitmapTextNode>("pastDaysTxt");
            _stats0statsNameTxt = _stats0.FindById<BitmapTextNode>("statsNameTxt");
            _stats1statsNameTxt = _stats1.FindById<BitmapTextNode>("statsNameTxt");
            _stats2statsNameTxt = _stats2.FindById<BitmapTextNode>("statsNameTxt");
            _stats3statsNameTxt = _stats3.FindById<BitmapTextNode>("statsNameTxt");
            _stats0machineNameTxt = _stats0.FindById<BitmapTextNode>("machineNameTxt");
            _stats1machineNameTxt = _stats1.FindById<BitmapTextNode>("machineNameTxt");
            _stats2machineNameTxt = _stats2.FindById<BitmapTextNode>("machineNameTxt");
            _stats3machineNameTxt = _stats3.FindById<BitmapTextNode>("machineNameTxt");
            // These three nodes sit under the progress bar, which is itself found under
            // legacyMedal two lines earlier.
            _progressBarBtn = _legacyMedalProgress.FindById<ButtonNode>("progressBarBtn");
            _tooltipContainer = _legacyMedalProgress.FindById<ContainerNode>("tooltipContainer");
            _legacyMedalProgressValueTxt = _legacyMedalProgress.FindById<BitmapTextNode>("legacyMedalProgressValueTxt");

            // The base call comes after every field is assigned.
            base.InitializeComponents();
        }

        // Node references.
        protected ControlNode _background;
        protected ButtonNode _dralevoMod;
        protected ControlNode _facebookArea;
        protected BitmapTextNode _memberSinceTxt;
        protected ControlNode _showroomFeature;
        protected ButtonNode _editMyInfoBtn;
        protected ControlNode _statsArea;
        protected BitmapTextNode _userName;
        protected ControlNode _contentStates;
        protected ControlNode _coinReward;
        protected BitmapTextNode _friendsCountTxt;
        protected ButtonNode _fbConnectBtn;
        protected ButtonNode _supportBtnOld;
        protected ButtonNode _showroomBtn;
        protected ButtonNode _supportBtn;
        /// <summary>
        /// These four containers feed the StatisticView slots, and the state ids of stats0 are read
        /// by SetHighlights.
        /// </summary>
        protected ControlNode _stats0;
        protected ControlNode _stats1;
        protected ControlNode _stats2;
        protected ControlNode _stats3;
        protected ContainerNode _holderMedal;
        protected ContainerNode _holderBadges;
        protected WidgetNode _badgesHolders;
        protected ContainerNode _legacyMedal;
        protected ControlNode _navigationsContainer;
        protected BitmapTextNode _coinRewardTxt;
        protected ControlNode _medalTxt;
        protected ProgressBarNode _legacyMedalProgress;
        protected ContainerNode _medalsHolder;
        protected BitmapTextNode _legacyMedalValueTxt;
        protected ButtonNode _prevtBtn;
        protected ButtonNode _nextBtn;
        protected ControlNode _pages;
        protected BitmapTextNode _stats0statsValueTxt;
        protected BitmapTextNode _stats1statsValueTxt;
        protected BitmapTextNode _stats2statsValueTxt;
        protected BitmapTextNode _stats3statsValueTxt;
        protected BitmapTextNode _stats0pastDaysTxt;
        protected BitmapTextNode _stats1pastDaysTxt;
        protected BitmapTextNode _stats2pastDaysTxt;
        protected BitmapTextNode _stats3pastDaysTxt;
        protected BitmapTextNode _stats0statsNameTxt;
        protected BitmapTextNode _stats1statsNameTxt;
        protected BitmapTextNode _stats2statsNameTxt;
        protected BitmapTextNode _stats3statsNameTxt;
        protected BitmapTextNode _stats0machineNameTxt;
        protected BitmapTextNode _stats1machineNameTxt;
        protected BitmapTextNode _stats2machineNameTxt;
        protected BitmapTextNode _stats3machineNameTxt;
        protected ButtonNode _progressBarBtn;
        protected ContainerNode _tooltipContainer;
        protected BitmapTextNode _legacyMedalProgressValueTxt;

        #endregion


        /// <summary>
        /// Wraps one statistic slot: a container whose state picks the statistic shown, plus value
        /// and days texts that are filled in.
        /// </summary>
        private class StatisticView
        {
            private readonly ControlNode _container;
            private readonly BitmapTextNode _valueTxt;
            private readonly BitmapTextNode _daysTxt;
            private readonly string _defaultState;

            public StatisticView(ControlNode container, BitmapTextNode valueTxt, BitmapTextNode daysTxt)
            {
                _container = container;
                _valueTxt = valueTxt;
                _daysTxt = daysTxt;
                // Records the state that is active when the slot is built, during InitializeData.
                // SetEmpty returns to that state, so no stat state should be set before then.
                _defaultState = container.GetActiveStateId();
            }

            /// <summary>
            /// Resets to the recorded state, then posts the requested one, so the new state starts
            /// from the same baseline every time.
            /// </summary>
            public void Initialize(string stateName, string value, string days)
            {
                SetEmpty();

                _container.PostStateMachineEvent(stateName); 
                // The node's current text is the format template, so it must contain a {0}
                // placeholder when this runs; the formatted result replaces it.
                _valueTxt.TextRenderer.Text = string.Format(_valueTxt.TextRenderer.Text, value);
                _daysTxt.TextRenderer.Text = string.Format(_daysTxt.TextRenderer.Text, days);
            }

            public void SetEmpty()
            {
                // Posts the recorded starting state as an event; the texts themselves are not
                // changed here.
                _container.PostStateMachineEvent(_defaultState);
            }
        }
    }
}
