/*
 * Drives the inbox pane's tabbed content from a scene resource: an inbox list, a gifts tab with a
 * checkable friends list, an invite tab with a checkable users list, and a connect screen.
 * InitializeComponents resolves the named scene nodes into fields, OnInitialize subscribes to
 * their clicks and text changes, and the public methods let an owning presenter fill the lists and
 * switch visuals by sending States names to node state machines. User actions flow back out as C#
 * events, and row-level actions raised by the list bindings are re-raised under this control's own
 * events. The list models, bindings and tables are built on the first Setup call and reused
 * afterwards, so per-row events only exist once the matching list has been set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.Model.Inbox;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UserInterface;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Slots.Common;
using Slots.Common.Authentication;
using Slots.Common.Entities.Inbox;
using Slots.Common.Friends;
using Slots.Common.Images;
using Slots.Common.Items;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.UserCenter;
using ZALVETIA.Common.UserInterface.UserCenter.Inbox;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Loads its node tree from the given scene resource and implements IInboxTabContentPane,
    /// exposing itself as Content and forwarding the interface's Initialize to the UiControl base.
    /// </summary>
    [SceneResource("UserInbox/TabContentPane/scene.object", SceneAspect.Default)]
    public sealed class InboxTabContentUiControl : UiControl, IInboxTabContentPane
    {
        /// <summary>
        /// Event names sent to node state machines; each must match a transition defined in the
        /// scene, and names such as NoItems, List and Up are shared by several different nodes.
        /// </summary>
        public static class States
        {
            public const string InboxTab = "inbox_tab";
            public const string GiftsTab = "gifts_tab";
            public const string InviteTab = "invite_tab";
            public const string FbConnect = "fb_connect";

            public const string NoItems = "no_items";
            public const string List    = "list";

            public const string Up = "up";

            public const string DisabledAnimation = "disabled_animation";

            public const string OneGift   = "one_gift";
            public const string ManyGifts = "many_gifts";

            public const string AllFriends = "all_friends";
            public const string Lantavex    = "lantavex";
            public const string Facebook   = "facebook";
            public const string Cc         = "cc";
            public const string Fb         = "fb";

            public const string Default = "default";
            public const string Mca     = "mca";
        }

        /// <summary>
        /// Handed to InboxBinding on the first SetupInboxItemsList call; later calls do not use it
        /// again.
        /// </summary>
        private readonly IListItemHandlingStrategiesFactory _listItemHandlingStrategiesFactory;

        /// <summary>
        /// Injected helper that this control tags in its constructor and disposes in Dispose(true),
        /// so the control owns its lifetime.
        /// </summary>
        private readonly LoadImageHelper _loadImageHelper;

        /// <summary>
        /// Injected provider that is disposed together with this control in Dispose(true).
        /// </summary>
        private readonly IUserAvatarProvider _userAvatarProvider;

        /// <summary>
        /// Used by DecreaseAcceptAllEntityCounter to broadcast InboxUpdateAcceptAllEvent while the
        /// accept-all counter stays above zero.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Bindings stay null until their list's first Setup call; each is created once, so its
        /// event subscriptions are never duplicated, and Dispose releases them null-safely.
        /// </summary>
        private InboxBinding _inboxBinding;

        private GameFriendsBinding _gameFriendsBinding;

        private InviteableUsersBinding _inviteableUsersBinding;

        /// <summary>
        /// Created once and then mutated in place (rows removed and inserted), unlike the two
        /// checkable models, which are replaced on every setup.
        /// </summary>
        private SimpleListModel<IInboxEntity> _inboxListModel;

        private WrapSimpleListModel<CheckboxItem<IGameFriend>> _gameFriendsListModel;

        private WrapSimpleListModel<CheckboxItem<IUser>> _inviteableUsersListModel;

        /// <summary>
        /// Tables built by UIUtils.CreateList to fit their placeholder's bounding rect and added as
        /// children of that placeholder; null until first setup.
        /// </summary>
        private TableNode _inboxList;

        private TableNode _gameFriendsList;

        private TableNode _inviteableUsersList;

        // ReSharper disable All

        protected ControlNode _tabsContentContainer;
        /// <summary>
        /// Scene nodes looked up by id in InitializeComponents; they stay null until that runs, so
        /// every method that touches them depends on that lookup.
        /// </summary>
        protected WidgetNode _marketingArea;
        protected ControlNode _inboxTabContent;
        protected ControlNode _giftsTabContent;
        protected ControlNode _inviteTabContent;
        protected ButtonNode _fbConnectBtn;
        protected ContainerNode _mcaHolder;
        protected ButtonNode _goToGiftsBtn1;
        protected ContainerNode _inboxListPlaceItem;
        protected ButtonNode _goToInviteBtn;
        protected BitmapTextNode _countDownTimer;
        protected ContainerNode _giftsListPlaceItem;
        protected CheckBoxNode _selectAllFriendsCheckbox;
        protected TtfTextEditNode _searchEditTxt;
        protected BitmapTextNode _searchTextHint1;
        protected ButtonNode _sendCoinsBtn;
        protected ButtonNode _goToGiftsBtn2;
        protected ContainerNode _inviteListPlaceItem;
        protected CheckBoxNode _selectAllInvitesCheckbox;
        protected ButtonNode _inviteBtn;
        protected TtfTextEditNode _searchEditTxt2;
        protected BitmapTextNode _searchTextHint2;
        protected CheckBoxNode _friendsCheckBox;
        protected ControlNode _giftsValueContainer;
        protected ControlNode _friendsDropdownState;
        protected ButtonNode _facebookBtn;
        protected ButtonNode _telrarenBtn;
        protected ButtonNode _allFriendsBtn;
        protected ControlNode _selectedFriendsType;
        protected BitmapTextNode _manyGiftsValueText;
        // ReSharper restore All

        public InboxTabContentUiControl
        (
            AbstractNode                    root,
            IListItemHandlingStrategiesFactory listItemHandlingStrategiesFactory,
            LoadImageHelper loadImageHelper,
            IUserAvatarProvider userAvatarProvider,
            IEventAggregator eventAggregator)
            : base(root)
        {
            // Stores the collaborators only; node lookups and event wiring happen later in
            // InitializeComponents and OnInitialize.
            _listItemHandlingStrategiesFactory = listItemHandlingStrategiesFactory;
            _loadImageHelper = loadImageHelper;
            _userAvatarProvider = userAvatarProvider;
            _eventAggregator = eventAggregator;

            _loadImageHelper.Tag = "InboxTabContentUiControl";
        }

        /// <summary>
        /// Subscribes handlers to the node fields that InitializeComponents filled, so it relies on
        /// that lookup having already happened.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _goToGiftsBtn1.Clicked                   += OnGoToGiftsButtonClicked;
            // The gifts button on the invite tab raises GameRequestButtonClicked, while the one on
            // the inbox tab raises GoToGiftsButtonClicked, so the two gifts buttons report
            // different events.
            _goToGiftsBtn2.Clicked                   += OnGameRequestButtonClicked;
            _goToInviteBtn.Clicked                   += OnGoToInviteButtonClicked;
            _selectAllFriendsCheckbox.Clicked        += OnSelectAllFriendsCheckboxClicked;
            _selectAllInvitesCheckbox.Clicked        += onSelectAllInvitesCheckboxClicked;
            _sendCoinsBtn.Clicked                    += OnSendCoinsBtnClicked;
            _inviteBtn.Clicked                       += OnInviteBtnClicked;
            _fbConnectBtn.Clicked                    += OnFbConnectBtnClicked;
            _searchEditTxt.TextLineRenderer.TextChanged += OnSearchEditTextChanged;
            _searchEditTxt2.TextLineRenderer.TextChanged += OnSearchEditTextChanged2;
            // Each filter button goes through OnInviteFilterChanged, which updates the label and
            // dropdown states before raising InviteableUsersFilterChanged.
            _telrarenBtn.Clicked             += () => OnInviteFilterChanged(FriendType.Lantavex);
            _facebookBtn.Clicked                     += () => OnInviteFilterChanged(FriendType.Facebook);
            _allFriendsBtn.Clicked                   += () => OnInviteFilterChanged(FriendType.All);
        }

        /// <summary>
        /// A null control is ignored and the marketing area keeps its current state; otherwise the
        /// control's root node is placed into the holder and the marketing area switches to its Mca
        /// state.
        /// </summary>
        public void SetInboxTabMca(IMcaUiControl mcaNode)
        {
            if (mcaNode == null)
            {
                return;
            }

            _mcaHolder.AddChild(mcaNode.RootObject);
            MarketingArea_Mca();
        }

        /// <summary>
        /// For more than one gift it shows the many-gifts state with the count as text (3 shows
        /// "3"); for 1, 0 or a negative count it shows the one-gift state. The returned task comes
        /// from posting DisabledAnimation to the send button, so callers can await it.
        /// </summary>
        public Task SendCoinsBtnSentAnimationAsync(int sentGifts)
        {
            if (sentGifts > 1)
            {
                GiftsValueContainer_ManyGifts();
                _manyGiftsValueText.TextRenderer.Text = sentGifts.ToString();
            }
            else
            {
                GiftsValueContainer_OneGift();
            }

            return _sendCoinsBtn.PostStateMachineEventAsync(States.DisabledAnimation);
        }

        public void CleanGameFriendsSearchEditText()
        {
            // Empties the gifts-tab search field; the search hint is only toggled from
            // OnSearchEditTextChanged.
            _searchEditTxt.TextLineRenderer.Text = string.Empty;
        }

        public void CleanInviteableUsersSearchEditText()
        {
            _searchEditTxt2.TextLineRenderer.Text = string.Empty;
        }

        /// <summary>
        /// Inserts the new items just below the given entity. For example, with the entity at row 2
        /// and three items, they fill rows 3 to 5. The sequence is materialised with ToList before
        /// insertion, and the table is redrawn once through Invalidate.
        /// </summary>
        public void InsertAfter(IInboxEntity entity, IEnumerable<IInboxEntity> inboxItems)
        {
            var presedingEntityIndex = _inboxListModel.GetIndexByData(entity);
            _inboxListModel.InsertRange(presedingEntityIndex.Row + 1, inboxItems.ToList());
            _inboxListModel.Invalidate();
        }

        public void RemoveItem(IInboxEntity inboxItem)
        {
            // Removes the row that holds this data object and redraws the table.
            _inboxListModel.RemoveData(inboxItem);
            _inboxListModel.Invalidate();
        }

        /// <summary>
        /// Removes each item, then invalidates once. Callers pass lazy filters over InboxItemsList,
        /// which is a copied list, so the filter walks a snapshot while rows leave the model.
        /// </summary>
        public void RemoveItems(IEnumerable<IInboxEntity> inboxItems)
        {
            inboxItems.ForEach(x => _inboxListModel.RemoveData(x));
            _inboxListModel.Invalidate();
        }

        /// <summary>
        /// Removes rows by position, not by identity: the count of inboxItems rows directly after
        /// the entity. With the entity at row 4 and two items, rows 5 and 6 go, whatever data they
        /// hold, so it expects those rows to be exactly the items that InsertAfter added.
        /// </summary>
        public void RemoveAfter(IInboxEntity entity, IEnumerable<IInboxEntity> inboxItems)
        {
            var presedingEntityIndex = _inboxListModel.GetIndexByData(entity);
            _inboxListModel.RemoveRows(presedingEntityIndex.Row + 1, inboxItems.Count());
            _inboxListModel.Invalidate();
        }

        /// <summary>
        /// Lantavex maps to the Cc label state, and any type other than Lantavex or Facebook falls
        /// back to all friends.
        /// </summary>
        public void SetInviteFilterState(FriendType friendType)
        {
            switch (friendType)
            {
                case FriendType.Lantavex:
                    SelectedFriendsType_Cc();
                    FriendsDropdownState_Lantavex();

                    break;

                case FriendType.Facebook:
                    SelectedFriendsType_Fb();
                    FriendsDropdownState_Facebook();
                    break;

                default:
                    SelectedFriendsType_AllFriends();
                    FriendsDropdownState_AllFriends();
                    break;
            }

            // Cleared after every branch, including the default one, so a filter change always
            // leaves the filter checkbox unchecked.
            _friendsCheckBox.Checked = false;
        }

        /// <summary>
        /// Formats the span with ToTimeWithTotalHoursString and writes it to the gifts-tab
        /// countdown text.
        /// </summary>
        public void UpdateTimeToSendingGiftsMs(TimeSpan time)
        {
            _countDownTimer.TextRenderer.Text = time.ToTimeWithTotalHoursString();
        }

        /// <summary>
        /// These handlers only re-raise the matching public event through ?.Invoke, so a click with
        /// no subscriber does nothing.
        /// </summary>
        private void OnGoToInviteButtonClicked()
        {
            GoToInviteButtonClicked?.Invoke();
        }

        private void OnGoToGiftsButtonClicked()
        {
            GoToGiftsButtonClicked?.Invoke();
        }

        private void OnGameRequestButtonClicked()
        {
            GameRequestButtonClicked?.Invoke();
        }

        private void OnSelectAllFriendsCheckboxClicked()
        {
            // Forwards the checkbox's Checked value as it is read when the click handler runs.
            var state = _selectAllFriendsCheckbox.Checked;
            SelectAllFriendsCheckboxStateChanged?.Invoke(state);
        }

        private void onSelectAllInvitesCheckboxClicked()
        {
            var state = _selectAllInvitesCheckbox.Checked;
            SelectAllInvitesCheckboxStateChanged?.Invoke(state);
        }

        private void OnSendCoinsBtnClicked()
        {
            SendCoinsButtonClicked?.Invoke();
        }

        private void OnInviteBtnClicked()
        {
            InviteButtonClicked?.Invoke();
        }

        private void OnFbConnectBtnClicked()
        {
            FbConnectButtonClicked?.Invoke();
        }

        private void OnSearchEditTextChanged(string text)
        {
            // The hint shows only while the field is empty or null, so typing "a" hides it and
            // clearing the field shows it again. The text is then forwarded to subscribers.
            _searchTextHint1.Hidden = (string.IsNullOrEmpty(text) == false);
            GameFriendsSearchEditTextChanged?.Invoke(text);
        }

        private void OnSearchEditTextChanged2(string text)
        {
            // Same rule as the gifts-tab search, applied to the invite-tab field and hint.
            _searchTextHint2.Hidden = (string.IsNullOrEmpty(text) == false);
            InviteableUsersSearchEditTextChanged?.Invoke(text);
        }

        /// <summary>
        /// Visual state is updated before the event fires, so subscribers already see the new label
        /// and dropdown states.
        /// </summary>
        private void OnInviteFilterChanged(FriendType friendType)
        {
            SetInviteFilterState(friendType);
            InviteableUsersFilterChanged?.Invoke(friendType);
        }

        /// <summary>
        /// Outward events that the owning presenter subscribes to; each one is raised through
        /// ?.Invoke.
        /// </summary>
        public event Action GoToGiftsButtonClicked;
        public event Action GoToInviteButtonClicked;
        public event Action GameRequestButtonClicked;
        public event Action<bool> SelectAllFriendsCheckboxStateChanged;
        public event Action<bool> SelectAllInvitesCheckboxStateChanged;

        /// <summary>
        /// Raised only through the lambdas attached to InboxBinding in SetupInboxItemsList, so none
        /// of these fire before the inbox list is first set up.
        /// </summary>
        public event Action<IInboxItemHandlingStrategy> InboxItemApplyClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemAcceptClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemIgnoreClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemSendCoinsClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemCollectClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemCollectAllClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemCollectAllAndGiftBackBtnClicked;
        public event Action<IInboxItemHandlingStrategy, bool> CoinGiftsDropDownBoxStateChanged;
        public event Action<IInboxItemHandlingStrategy> InboxItemCollectAndGiftBackBtnClicked;
        /// <summary>
        /// Raised from GameFriendsBinding and InviteableUsersBinding;
        /// UserProfileDetailsButtonClicked is shared by both lists, so subscribers cannot tell from
        /// the event which list the click came from.
        /// </summary>
        public event Action<IGameFriend, bool> FriendsSceneItemCheckBoxStateChanged;
        public event Action<IUser, bool> InvitesSceneItemCheckBoxStateChanged;
        public event Action<IUser> UserProfileDetailsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> InboxItemUserProfileDetailsButtonClicked;
        public event Action SendCoinsButtonClicked;
        public event Action InviteButtonClicked;
        public event Action FbConnectButtonClicked;
        public event Action<string> GameFriendsSearchEditTextChanged;
        public event Action<string> InviteableUsersSearchEditTextChanged;
        public event Action<FriendType> InviteableUsersFilterChanged;
        public event Action<IInboxItemHandlingStrategy> OnBuyPersonalOfferButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnOpenPackageButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnAcceptAllButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectCashbackBonusButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCashbackPromoGoToPaymentPageButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCashbackPromoCountdownCompleted;
        public event Action<IInboxItemHandlingStrategy> OnConvertTicketsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectTicketsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnExtraPicksClaimButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectXmasBonusButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnPlayVideoAdsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnActivateBombStrikeBonus;
        public event Action<IInboxItemHandlingStrategy> OnClaimBarClicked;
        public event Action<IInboxItemHandlingStrategy> OpenCraftingBoxButtonClicked;

        /// <summary>
        /// Write-only switch for whether the friends filter checkbox accepts touch.
        /// </summary>
        public bool InviteableUsersFilterEnabled
        {
            set { _friendsCheckBox.AcceptTouch = value; }
        }

        /// <summary>
        /// Reads and writes the checkbox directly; setting it does not change any row's IsChecked,
        /// which is what SetCheckStateToAllGameFriendsItems is for.
        /// </summary>
        public bool IsSelectAllFriendsCheckboxChecked
        {
            get { return _selectAllFriendsCheckbox.Checked; }
            set { _selectAllFriendsCheckbox.Checked = value; }
        }

        public bool IsSelectAllInvitesCheckboxChecked
        {
            get { return _selectAllInvitesCheckbox.Checked; }
            set { _selectAllInvitesCheckbox.Checked = value; }
        }

        public ButtonNode GoToGiftsBtn1
        {
            get { return _goToGiftsBtn1; }
        }

        public ButtonNode GoToGiftsBtn2
        {
            get { return _goToGiftsBtn2; }
        }

        public ButtonNode GoToInviteBtn
        {
            get { return _goToInviteBtn; }
        }

        public ButtonNode FbConnectBtn
        {
            get { return _fbConnectBtn; }
        }

        /// <summary>
        /// Returns null before SetupGameFriendsList has run, while GameFriendsList returns an empty
        /// sequence in that case, so callers need to handle both shapes.
        /// </summary>
        public IGameFriend[] SelectedFriends
        {
            get { return GetSelectedItems(_gameFriendsListModel); }
        }

        public IEnumerable<IGameFriend> GameFriendsList
        {
            get { return GetItems(_gameFriendsListModel); }
        }

        public IUser[] SelectedInviteableUsers
        {
            get { return GetSelectedItems(_inviteableUsersListModel); }
        }

        public IEnumerable<IUser> InviteableUsersList
        {
            get { return GetItems(_inviteableUsersListModel); }
        }

        /// <summary>
        /// Returns an empty sequence when there is no model; otherwise a lazy projection over the
        /// live model, so enumerating it later reflects rows added or removed since.
        /// </summary>
        private static IEnumerable<T> GetItems<T>(WrapSimpleListModel<CheckboxItem<T>> listModel)
        {
            return listModel == null
                ? Enumerable.Empty<T>()
                : listModel.Select(item => item.Data);
        }

        /// <summary>
        /// Returns null when the list was never set up; otherwise an array of the checked items in
        /// row order. With three rows and only the second checked, the array has one element, and
        /// with none checked it is empty.
        /// </summary>
        private static T[] GetSelectedItems<T>(WrapSimpleListModel<CheckboxItem<T>> listModel)
        {
            return listModel == null
                ? null
                : listModel.Where(item => item.IsChecked).Select(item => item.Data).ToArray();
        }

        public IEnumerable<IInboxEntity> InboxItemsList
        {
            // Returns null before setup; otherwise a new list that copies the model's entity
            // references, so callers can remove rows while enumerating it.
            // DecreaseAcceptAllEntityCounter and RemoveAllPendingInvites enumerate it without a
            // null check, so they expect SetupInboxItemsList to have run.
            get { return _inboxListModel == null ? null : new List<IInboxEntity>(_inboxListModel); }
        }

        public void SetInboxTabContentState(InboxTabState state)
        {
            SetTabContentState(_inboxTabContent, state);
        }

        public void SetGiftsTabContentState(InboxTabState state)
        {
            SetTabContentState(_giftsTabContent, state);
        }

        public void SetInviteTabContentState(InboxTabState state)
        {
            SetTabContentState(_inviteTabContent, state);
        }

        /// <summary>
        /// Maps NoItems and List to the matching state event on the given tab node; any other value
        /// posts nothing and leaves the tab unchanged.
        /// </summary>
        private void SetTabContentState(ControlNode tabContent, InboxTabState state)
        {
            switch (state)
            {
                case InboxTabState.NoItems:
                    tabContent.PostStateMachineEvent(States.NoItems);
                    break;

                case InboxTabState.List:
                    tabContent.PostStateMachineEvent(States.List);
                    break;
            }
        }

        /// <summary>
        /// Sends the matching event to the tabs container; a value outside the four cases sends
        /// nothing.
        /// </summary>
        public void SwitchToContent(InboxContent contentState)
        {
            switch (contentState)
            {
                case InboxContent.InboxTab:
                    TabsContentContainer_InboxTab();
                    break;

                case InboxContent.GiftsTab:
                    TabsContentContainer_GiftsTab();
                    break;

                case InboxContent.InviteTab:
                    TabsContentContainer_InviteTab();
                    break;

                case InboxContent.FbConnect:
                    TabsContentContainer_FbConnect();
                    break;
            }
        }

        /// <summary>
        /// The first call builds the binding, wires every row event to this control's events, wraps
        /// the items in a model, and creates a table that fits the placeholder. Later calls keep
        /// the same model, binding and table and only swap the rows, so inboxUiControlsMapping is
        /// used on the first call only.
        /// </summary>
        public void SetupInboxItemsList(IList<IInboxEntity> inboxItems, IInboxUiControlsMapping inboxUiControlsMapping)
        {
            if (_inboxListModel == null)
            {
                _inboxBinding = new InboxBinding(_listItemHandlingStrategiesFactory, inboxUiControlsMapping);

                _inboxBinding.ApplyClicked                      += strategy => InboxItemApplyClicked?.Invoke(strategy);
                _inboxBinding.AcceptClicked                     += strategy => InboxItemAcceptClicked?.Invoke(strategy);
                _inboxBinding.IgnoreClicked                     += strategy => InboxItemIgnoreClicked?.Invoke(strategy);
                _inboxBinding.SendCoinsClicked                   += strategy => InboxItemSendCoinsClicked?.Invoke(strategy);
                _inboxBinding.CollectClicked                    += strategy => InboxItemCollectClicked?.Invoke(strategy);
                _inboxBinding.CollectAllClicked                 += strategy => InboxItemCollectAllClicked?.Invoke(strategy);
                _inboxBinding.CollectAllAndGiftBackBtnClicked   += strategy => InboxItemCollectAllAndGiftBackBtnClicked?.Invoke(strategy);
                _inboxBinding.DropDownBoxStateChanged           += (strategy, state) => CoinGiftsDropDownBoxStateChanged?.Invoke(strategy, state);
                _inboxBinding.UserProfileDetailsButtonClicked   += strategy => InboxItemUserProfileDetailsButtonClicked?.Invoke(strategy);
                _inboxBinding.CollectAndGiftBackBtnClicked      += strategy => InboxItemCollectAndGiftBackBtnClicked?.Invoke(strategy);
                _inboxBinding.OnBuyPersonalOfferButtonClicked   += strategy => OnBuyPersonalOfferButtonClicked?.Invoke(strategy);
                _inboxBinding.OnOpenPackageButtonClicked        += strategy => OnOpenPackageButtonClicked?.Invoke(strategy);
                _inboxBinding.OnAcceptAllButtonClicked          += strategy => OnAcceptAllButtonClicked?.Invoke(strategy);
                _inboxBinding.OnCollectCashbackBonusButtonClicked += strategy => OnCollectCashbackBonusButtonClicked?.Invoke(strategy);
                _inboxBinding.OnCashbackPromoGoToPaymentPageButtonClicked += strategy => OnCashbackPromoGoToPaymentPageButtonClicked?.Invoke(strategy);
                _inboxBinding.OnCashbackPromoCountdownCompleted += strategy => OnCashbackPromoCountdownCompleted?.Invoke(strategy);
                _inboxBinding.OnConvertTicketsButtonClicked     += strategy => OnConvertTicketsButtonClicked?.Invoke(strategy);
                _inboxBinding.OnCollectTicketsButtonClicked     += strategy => OnCollectTicketsButtonClicked?.Invoke(strategy);
                _inboxBinding.OnExtraPicksClaimButtonClicked    += strategy => OnExtraPicksClaimButtonClicked?.Invoke(strategy);
                _inboxBinding.OnCollectXmasBonusButtonClicked   += strategy => OnCollectXmasBonusButtonClicked?.Invoke(strategy);
                _inboxBinding.OnPlayVideoAdsButtonClicked       += strategy => OnPlayVideoAdsButtonClicked?.Invoke(strategy);
                _inboxBinding.OnActivateBombStrikeBonusButtonClicked += strategy => OnActivateBombStrikeBonus?.Invoke(strategy);
                _inboxBinding.OnBarClaimClicked                 += strategy => OnClaimBarClicked?.Invoke(strategy);
                _inboxBinding.OnOpenCraftingBoxButtonClicked    += strategy => OpenCraftingBoxButtonClicked?.Invoke(strategy);

                // The model exists before the table so it can be assigned as DataModel before the
                // table's Initialize call.
                _inboxListModel = new SimpleListModel<IInboxEntity>(inboxItems);

                _inboxList = UIUtils.CreateList(_inboxBinding, _inboxListPlaceItem.BoundingRect, 1);
                _inboxList.DataModel = _inboxListModel;
                _inboxList.Initialize();

                _inboxListPlaceItem.AddChild(_inboxList);
            }
            else
            {
                // Clears only when there are rows, then refills from index 0 and redraws once.
                if (_inboxListModel.RowsCount > 0)
                    _inboxListModel.RemoveRows(0, _inboxListModel.RowsCount);

                _inboxListModel.InsertRange(0, inboxItems);
                _inboxListModel.Invalidate();
            }
        }

        /// <summary>
        /// The first call builds the binding and table much like the inbox list. Later calls keep
        /// the table and binding but replace the model with a freshly built checkable one, scroll
        /// back to the top, and redraw; itemFunc is used on the first call only.
        /// </summary>
        public void SetupGameFriendsList
        (
            IEnumerable<IGameFriend> gameFriends,
            bool checkboxesInitialState,
            Func<InboxUsersUiControl<IGameFriend>> itemFunc
        )
        {
            if (_gameFriendsListModel == null)
            {
                _gameFriendsBinding = new GameFriendsBinding(itemFunc);
                _gameFriendsBinding.FriendsSceneItemCheckBoxStateChanged +=
                    (data, state) => FriendsSceneItemCheckBoxStateChanged?.Invoke(data, state);
                _gameFriendsBinding.UserProfileDetailsButtonClicked +=
                    user => UserProfileDetailsButtonClicked?.Invoke(user);

                _gameFriendsListModel = CreateCheckableList(gameFriends, checkboxesInitialState);
                _gameFriendsList = UIUtils.CreateList(_gameFriendsBinding, _giftsListPlaceItem.BoundingRect, 2);
                _gameFriendsList.DataModel = _gameFriendsListModel;
                _gameFriendsList.Initialize();

                _giftsListPlaceItem.AddChild(_gameFriendsList);
            }
            else
            {
                _gameFriendsListModel = CreateCheckableList(gameFriends, checkboxesInitialState);
                _gameFriendsList.DataModel = _gameFriendsListModel;
                (_gameFriendsList as ScrollAreaNode).ScrollTo(new Vector2D(0f, 0f));
                _gameFriendsListModel.Invalidate();
            }
        }

        public void SetupInviteableUsersList
        (
            IEnumerable<IUser> inviteableUsers,
            bool checkboxesInitialState,
            Func<InboxUsersUiControl<IUser>> inboxUsersItemFunc
        )
        {
            // Unlike the other two setup methods, this also rebuilds when the table is missing,
            // not only when the model is missing.
            if (_inviteableUsersListModel == null || _inviteableUsersList == null)
            {
                _inviteableUsersBinding = new InviteableUsersBinding(inboxUsersItemFunc);
                _inviteableUsersBinding.InvitesSceneItemCheckBoxStateChanged +=
                    (data, state) => InvitesSceneItemCheckBoxStateChanged?.Invoke(data, state);
                _inviteableUsersBinding.UserProfileDetailsButtonClicked +=
                    user => UserProfileDetailsButtonClicked?.Invoke(user);

                _inviteableUsersListModel = CreateCheckableList(inviteableUsers, checkboxesInitialState);
                _inviteableUsersList = UIUtils.CreateList(_inviteableUsersBinding, _inviteListPlaceItem.BoundingRect, 2);
                _inviteableUsersList.DataModel = _inviteableUsersListModel;
                _inviteableUsersList.Initialize();

                _inviteListPlaceItem.AddChild(_inviteableUsersList);
            }
            else
            {
                _inviteableUsersListModel = CreateCheckableList(inviteableUsers, checkboxesInitialState);
                _inviteableUsersList.DataModel = _inviteableUsersListModel;
                (_inviteableUsersList as ScrollAreaNode).ScrollTo(new Vector2D(0f, 0f));
                _inviteableUsersListModel.Invalidate();
            }
        }

        /// <summary>
        /// Wraps every item in a CheckboxItem whose IsChecked starts at the given value and
        /// materialises the result, so an empty input gives an empty model and later changes to the
        /// source do not reach it.
        /// </summary>
        private static WrapSimpleListModel<CheckboxItem<T>> CreateCheckableList<T>
        (
            IEnumerable<T> items,
            bool checkboxesInitialState
        )
        {
            var checkableItems = items
                                 .Select
                                     (item => new CheckboxItem<T>(item)
                                              {
                                                  IsChecked = checkboxesInitialState
                                              })
                                 .ToList();

            return new WrapSimpleListModel<CheckboxItem<T>>(checkableItems, 2);
        }

        /// <summary>
        /// Empties the inbox model but keeps it, so the next SetupInboxItemsList refills the same
        /// model and table; it does nothing before setup.
        /// </summary>
        public void ResetInboxItemsList()
        {
            if (_inboxListModel == null)
                return;

            _inboxListModel.RemoveRows(0, _inboxListModel.RowsCount);
            _inboxListModel.Invalidate();
        }

        /// <summary>
        /// Works on a snapshot that holds the same entity objects as the model. For example,
        /// accepted [5] and declined [7] marks entity 5 as Accepted and removes entity 7. An id
        /// found in both lists is marked and then removed. RemoveItems always invalidates, even
        /// with nothing to remove, so accepted-only changes are still redrawn.
        /// </summary>
        public void SetAcceptedPendingView(List<long> accepted, List<long> declined)
        {
            if (_inboxListModel == null)
            {
                return;
            }

            foreach (var inboxEntity in InboxItemsList)
            {
                if (accepted.Contains(inboxEntity.InboxId))
                {
                    inboxEntity.State = InboxItemState.Accepted;
                }
            }

            RemoveItems(InboxItemsList.Where(x => declined.Contains(x.InboxId)));
            ScrollUpTableView(_inboxList);
        }

        /// <summary>
        /// Starts an animated scroll to y 0 while keeping the table's current x position.
        /// </summary>
        private void ScrollUpTableView(TableNode view)
        {
            (view as ScrollAreaNode).ScrollToBehaviour.Begin(new Vector2D(view.TransformModel.PositionX, 0f), Vector2D.Zero);
        }

        /// <summary>
        /// Removes the accept-all rows together with any rows that are users, then scrolls the
        /// inbox back to the top.
        /// </summary>
        public void RemoveAllPendingInvites()
        {
            RemoveItems
            (
                InboxItemsList
                    .Where(x => x is AcceptAllEntity || x is IUser)
            );

            ScrollUpTableView(_inboxList);
        }

        /// <summary>
        /// The pane's content is this control itself.
        /// </summary>
        public AbstractNode Content
        {
            get { return this; }
        }

        /// <summary>
        /// Null-safe so it can be called before the inbox list exists.
        /// </summary>
        public void InvalidateInboxItemsList()
        {
            _inboxListModel?.Invalidate();
        }

        /// <summary>
        /// Only sets IsChecked on each wrapper and does not invalidate, so callers follow it with
        /// InvalidateGameFriendsList or InvalidateInvitesList to redraw.
        /// </summary>
        public void SetCheckStateToAllGameFriendsItems(bool state)
        {
            SetCheckStateToAllItems(_gameFriendsListModel, state);
        }

        public void SetCheckStateToAllInvitesItems(bool state)
        {
            SetCheckStateToAllItems(_inviteableUsersListModel, state);
        }

        /// <summary>
        /// Does nothing when the list was never set up.
        /// </summary>
        private static void SetCheckStateToAllItems<T>(WrapSimpleListModel<CheckboxItem<T>> listModel, bool state)
        {
            if (listModel == null)
            {
                return;
            }

            foreach (var checkboxItem in listModel)
            {
                checkboxItem.IsChecked = state;
            }
        }

        public void InvalidateGameFriendsList()
        {
            _gameFriendsListModel?.Invalidate();
        }

        public void InvalidateInvitesList()
        {
            _inviteableUsersListModel?.Invalidate();
        }

        /// <summary>
        /// Empties the model in place; the next SetupGameFriendsList replaces it with a new model
        /// anyway.
        /// </summary>
        public void ResetGameFriendsList()
        {
            if (_gameFriendsListModel == null)
                return;

            _gameFriendsListModel.RemoveRows(0, _gameFriendsListModel.RowsCount);
            _gameFriendsListModel.Invalidate();
        }

        public void ResetInvitesList()
        {
            if (_inviteableUsersListModel == null)
                return;

            _inviteableUsersListModel.RemoveRows(0, _inviteableUsersListModel.RowsCount);
            _inviteableUsersListModel.Invalidate();
        }

        /// <summary>
        /// Takes the first accept-all entity, or returns if there is none. The pre-decrement writes
        /// the new Value back to the entity. With Value 3 the result is 2, so the list scrolls up
        /// and InboxUpdateAcceptAllEvent is broadcast. With Value 1 the result is 0, so
        /// RemoveAllPendingInvites drops the accept-all row and the user rows.
        /// </summary>
        public void DecreaseAcceptAllEntityCounter()
        {
            var entity = InboxItemsList.FirstOrDefault(x => x is AcceptAllEntity);

            if (entity == null)
                return;

            var acceptAllEntity = (AcceptAllEntity)entity;

            var count = --acceptAllEntity.Value;
            if (count > 0)
            {
                ScrollUpTableView(_inboxList);
                _eventAggregator.SendMessage<InboxUpdateAcceptAllEvent>();
            }
            else
            {
                RemoveAllPendingInvites();
            }
        }

        /// <summary>
        /// Calls the base first and releases resources only on the disposing path. It disposes the
        /// injected helper and provider as owned objects, then any lazily created bindings and
        /// tables, using null checks for lists that were never set up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
                return;

            _loadImageHelper.Dispose();
            _userAvatarProvider.Dispose();
            _inboxBinding?.Dispose();
            _inboxList?.Dispose();
            _gameFriendsBinding?.Dispose();
            _gameFriendsList?.Dispose();
            _inviteableUsersBinding?.Dispose();
            _inviteableUsersList?.Dispose();
        }

        /// <summary>
        /// Each helper below sends one States name directly to a single node's state machine; the
        /// scene must define that transition for the visual change to happen.
        /// </summary>
        public void TabsContentContainer_InboxTab()
        {
            _tabsContentContainer.StateMachine.SendEvent(States.InboxTab);
        }

        public void TabsContentContainer_GiftsTab()
        {
            _tabsContentContainer.StateMachine.SendEvent(States.GiftsTab);
        }

        public void TabsContentContainer_InviteTab()
        {
            _tabsContentContainer.StateMachine.SendEvent(States.InviteTab);
        }

        public void TabsContentContainer_FbConnect()
        {
            _tabsContentContainer.StateMachine.SendEvent(States.FbConnect);
        }

        public void InboxTabContent_NoItems()
        {
            _inboxTabContent.StateMachine.SendEvent(States.NoItems);
        }

        public void InboxTabContent_List()
        {
            _inboxTabContent.StateMachine.SendEvent(States.List);
        }

        /// <summary>
        /// The Up helpers return a button or checkbox to its up state.
        /// </summary>
        public void GoToGiftsBtn1_Up()
        {
            _goToGiftsBtn1.StateMachine.SendEvent(States.Up);
        }

        public void GiftsTabContent_NoItems()
        {
            _giftsTabContent.StateMachine.SendEvent(States.NoItems);
        }

        public void GiftsTabContent_List()
        {
            _giftsTabContent.StateMachine.SendEvent(States.List);
        }

        public void GoToInviteBtn_Up()
        {
            _goToInviteBtn.StateMachine.SendEvent(States.Up);
        }

        public void SelectAllFriendsCheckbox_Up()
        {
            _selectAllFriendsCheckbox.StateMachine.SendEvent(States.Up);
        }

        public void SendCoinsBtn_Up()
        {
            _sendCoinsBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// SendCoinsBtnSentAnimationAsync posts this same event asynchronously and returns a task;
        /// this helper sends it without one.
        /// </summary>
        public void SendCoinsBtn_DisabledAnimation()
        {
            _sendCoinsBtn.StateMachine.SendEvent(States.DisabledAnimation);
        }

        public void GiftsValueContainer_OneGift()
        {
            _giftsValueContainer.StateMachine.SendEvent(States.OneGift);
        }

        public void GiftsValueContainer_ManyGifts()
        {
            _giftsValueContainer.StateMachine.SendEvent(States.ManyGifts);
        }

        public void InviteTabContent_NoItems()
        {
            _inviteTabContent.StateMachine.SendEvent(States.NoItems);
        }

        public void InviteTabContent_List()
        {
            _inviteTabContent.StateMachine.SendEvent(States.List);
        }

        public void GoToGiftsBtn2_Up()
        {
            _goToGiftsBtn2.StateMachine.SendEvent(States.Up);
        }

        public void SelectAllInvitesCheckbox_Up()
        {
            _selectAllInvitesCheckbox.StateMachine.SendEvent(States.Up);
        }

        public void InviteBtn_Up()
        {
            _inviteBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Same disabled animation event as the send button, applied to the invite button.
        /// </summary>
        public void InviteBtn_DisabledAnimation()
        {
            _inviteBtn.StateMachine.SendEvent(States.DisabledAnimation);
        }

        public void FriendsCheckBox_Up()
        {
            _friendsCheckBox.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Dropdown states are driven by SetInviteFilterState together with the matching
        /// SelectedFriendsType helper.
        /// </summary>
        public void FriendsDropdownState_AllFriends()
        {
            _friendsDropdownState.StateMachine.SendEvent(States.AllFriends);
        }

        public void FriendsDropdownState_Lantavex()
        {
            _friendsDropdownState.StateMachine.SendEvent(States.Lantavex);
        }

        public void FriendsDropdownState_Facebook()
        {
            _friendsDropdownState.StateMachine.SendEvent(States.Facebook);
        }

        public void FacebookBtn_Up()
        {
            _facebookBtn.StateMachine.SendEvent(States.Up);
        }

        public void TelrarenBtn_Up()
        {
            _telrarenBtn.StateMachine.SendEvent(States.Up);
        }

        public void AllFriendsBtn_Up()
        {
            _allFriendsBtn.StateMachine.SendEvent(States.Up);
        }

        public void SelectedFriendsType_AllFriends()
        {
            _selectedFriendsType.StateMachine.SendEvent(States.AllFriends);
        }

        /// <summary>
        /// SetInviteFilterState uses this label state for FriendType.Lantavex.
        /// </summary>
        public void SelectedFriendsType_Cc()
        {
            _selectedFriendsType.StateMachine.SendEvent(States.Cc);
        }

        /// <summary>
        /// SetInviteFilterState uses this label state for FriendType.Facebook.
        /// </summary>
        public void SelectedFriendsType_Fb()
        {
            _selectedFriendsType.StateMachine.SendEvent(States.Fb);
        }

        public void FbConnectBtn_Up()
        {
            _fbConnectBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// SetInboxTabMca switches to the Mca state once a control is placed in the holder; this
        /// returns the marketing area to its default.
        /// </summary>
        public void MarketingArea_Default()
        {
            _marketingArea.StateMachine.SendEvent(States.Default);
        }

        public void MarketingArea_Mca()
        {
            _marketingArea.StateMachine.SendEvent(States.Mca);
        }

        /// <summary>
        /// Each node is searched inside a parent found earlier, so the order matters: tab nodes
        /// come from the tabs container, and the gifts value text comes from the gifts value
        /// container inside the send button. The base InitializeComponents runs after all of them
        /// are assigned.
        /// </summary>
        protected override void InitializeComponents()
        {
            _tabsContentContainer =
                _sceneObject.FindById<ControlNode>("TabsContentContainer");
            _marketingArea =
                _sceneObject.FindById<WidgetNode>("MarketingArea");
            _inboxTabContent =
                _tabsContentContainer.FindById<ControlNode>("InboxTabContent");
            _giftsTabContent =
                _tabsContentContainer.FindById<ControlNode>("GiftsTabContent");
            _inviteTabContent =
                _tabsContentContainer.FindById<ControlNode>("InviteTabContent");
            _fbConnectBtn =
                _tabsContentContainer.FindById<ButtonNode>("FbConnectBtn");
            _mcaHolder =
                _marketingArea.FindById<ContainerNode>("McaHolder");
            _goToGiftsBtn1 =
                _inboxTabContent.FindById<ButtonNode>("GoToGiftsBtn1");
            _inboxListPlaceItem =
                _inboxTabContent.FindById<ContainerNode>("InboxListPlaceItem");
            _goToInviteBtn =
                _giftsTabContent.FindById<ButtonNode>("GoToInviteBtn");
            _countDownTimer =
                _giftsTabContent.FindById<BitmapTextNode>("CountDownTimer");
            _giftsListPlaceItem =
                _giftsTabContent.FindById<ContainerNode>("GiftsListPlaceItem");
            _selectAllFriendsCheckbox =
                _giftsTabContent.FindById<CheckBoxNode>("SelectAllFriendsCheckbox");
            _searchEditTxt =
                _giftsTabContent.FindById<TtfTextEditNode>("SearchEditTxt");
            _searchTextHint1 =
                _giftsTabContent.FindById<BitmapTextNode>("SearchTextHint1");
            _sendCoinsBtn =
                _giftsTabContent.FindById<ButtonNode>("SendCoinsBtn");
            _goToGiftsBtn2 =
                _inviteTabContent.FindById<ButtonNode>("GoToGiftsBtn2");
            _inviteListPlaceItem =
                _inviteTabContent.FindById<ContainerNode>("InviteListPlaceItem");
            _selectAllInvitesCheckbox =
                _inviteTabContent.FindById<CheckBoxNode>("SelectAllInvitesCheckbox");
            _inviteBtn =
                _inviteTabContent.FindById<ButtonNode>("InviteBtn");
            _searchEditTxt2 =
                _inviteTabContent.FindById<TtfTextEditNode>("SearchEditTxt2");
            _searchTextHint2 =
                _inviteTabContent.FindById<BitmapTextNode>("SearchTextHint2");
            _friendsCheckBox =
                _inviteTabContent.FindById<CheckBoxNode>("FriendsCheckBox");
            // Nested inside the send coins button, which is why it is looked up after
            // _sendCoinsBtn.
            _giftsValueContainer =
                _sendCoinsBtn.FindById<ControlNode>("GiftsValueContainer");
            // The dropdown state, the filter buttons and the selected-type label all sit inside
            // the friends filter checkbox.
            _friendsDropdownState =
                _friendsCheckBox.FindById<ControlNode>("FriendsDropdownState");
            _facebookBtn =
                _friendsCheckBox.FindById<ButtonNode>("FacebookBtn");
            _telrarenBtn =
                _friendsCheckBox.FindById<ButtonNode>("TelrarenBtn");
            _allFriendsBtn =
                _friendsCheckBox.FindById<ButtonNode>("AllFriendsBtn");
            _selectedFriendsType =
                _friendsCheckBox.FindById<ControlNode>("SelectedFriendsType");
            _manyGiftsValueText =
                _giftsValueContainer.FindById<BitmapTextNode>("ManyGiftsValueText");

            base.InitializeComponents();
        }

        /// <summary>
        /// Explicit implementation so callers holding IInboxTabContentPane reach the UiControl base
        /// Initialize.
        /// </summary>
        void IInboxTabContentPane.Initialize()
        {
            base.Initialize();
        }
    }
}
