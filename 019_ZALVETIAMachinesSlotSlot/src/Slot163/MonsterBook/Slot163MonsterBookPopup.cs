/*
 * Runs a book popup whose pages hold cards that the player buys with gems. PostInitialize reads
 * the book feature of the start-game response, builds one page object per page found in the scene,
 * sets each card's price and selection, and wires the buttons. A card click takes the gems off the
 * local count at once and then sends a collect request. A semaphore lets only one request run at a
 * time. A bonus or free-spins win closes the popup after an animation. When every card on the
 * active page is selected, a fresh start-game response is fetched and the popup moves to the next
 * page. Gem changes are published through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.SlotMarket;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;
using Evtero.Utils;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.MonsterBook
{
    /// <summary>
    /// Only the active page (the one the server reports as current) has its cards subscribed to
    /// clicks. The viewed page can differ from it, because the player can browse with the prev and
    /// next buttons.
    /// </summary>
    [SlotResource("slot/popups/monstersbook/scene.object")]
    internal class Slot163MonsterBookPopup
        : PopupV3Layout<Unit>,
            ISlotMarketPopup
    {
        #region Fields

        private readonly GameSession _gameSession;
        private readonly IEventAggregator _eventAggregator;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Built in page order, so each list index equals that page's PageId. ActivePage relies on
        /// this.
        /// </summary>
        private readonly List<Slot163PageInfo> _pages = new List<Slot163PageInfo>();
        /// <summary>
        /// Holds one permit, so only one collect request is in flight at a time. Later clicks wait
        /// their turn.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private ISlotMarketRequestHelper _requestHelper;
        private Slot163Config _config;
        private readonly GameComponent _closeBtn;
        private readonly GameComponent _prevBtn;
        private readonly GameComponent _nextBtn;
        private readonly GameComponent _gemsText;
        private readonly GameComponent _winText;
        private readonly ISoundPlayerWrapper _lockedPageSound;
        private readonly GameComponent _bookRoot;
        private readonly GameComponent _startFsAnimation;
        private readonly GameComponent _winBoxAnimation;
        private readonly GameComponent _outOfGemsTooltip;
        private readonly GameComponent _tutorial;
        private readonly int _pageCount;

        private Slot163FlyingObjectActivator _flyingObjectActivator;
        private Slot125ActionActivatorProvider _actionActivatorProvider;
        /// <summary>
        /// The page being viewed. The buttons move it, and UpdateActivePage clamps it.
        /// </summary>
        private int _currentPageIndex;
        /// <summary>
        /// The page whose cards can be bought. It is set only from the server's currentPage.
        /// </summary>
        private int _currentActivePageIndex;
        private int _gemsCount;
        /// <summary>
        /// The number of clicked cards whose collect has not finished yet. Close and navigation are
        /// turned back on only when this reaches zero.
        /// </summary>
        private int _collectCounter;
        /// <summary>
        /// Once this is set, by a free-spins win or by closing, clicks still waiting on the
        /// semaphore give the permit back and send no request.
        /// </summary>
        private bool _cancelAllRequests;

        private bool _isOutOfGemsVisible;
        private bool _isTutorialActive;

        private const string FlyObjectName = "slot/popups/monstersbook/card_fly.object";

        #endregion

        #region Properties

        public GameComponent GameScene => this;
        public TaskCompletionSource<bool> ShowCompletionSource { get; }
        public double WinAmount { get; protected set; }
        public bool IsBonusWin { get; protected set; }
        public bool IsFreeSpinsWin { get; protected set; }
        public CollectResponse LastCollectResponse { get; protected set; }
        private bool IsCanceled => _cancellationTokenSource.IsCancellationRequested;

        private Slot163PageInfo ActivePage => _pages[_currentActivePageIndex];

        private IEnumerable<Slot163PageInfo> InactivePages
            =>
            _pages.Where(page => page.PageId != _currentActivePageIndex);

        #endregion

        public Slot163MonsterBookPopup(ContainerNode node, GameSession gameSession, IEventAggregator eventAggregator) : base(node)
        {
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;

            _bookRoot = FindById("book_main");
            _gemsText = _bookRoot.FindById("gems_count_txt");
            _winText = _bookRoot.FindById("win_text");
            _lockedPageSound = _bookRoot.FindById("album_locked").GetSoundWrapper();
            _startFsAnimation = _bookRoot.FindById("start_fs");
            _winBoxAnimation = _bookRoot.FindById("anim_win_box");
            _outOfGemsTooltip = _bookRoot.FindById("no_gems_popup");
            _tutorial = _bookRoot.FindById("tutorial_arrow");

            _closeBtn = _bookRoot.FindById("btn_close_book");
            _prevBtn = _bookRoot.FindById("back_button");
            _nextBtn = _bookRoot.FindById("next_button");

            // Every child of the book's state machine is taken to be a page, and a child named
            // page{i} must exist for each index from 0 to _pageCount - 1.
            _pageCount = _bookRoot.GetStateMachine().Children.Count;

            ShowCompletionSource = new TaskCompletionSource<bool>();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        #region ISlotMarketPopup

        /// <summary>
        /// Must be called before the player can interact. The order matters: the page indices are
        /// set before pages are built, and card states are set before cards are made touchable or
        /// redrawn. ActivePage throws if the server's currentPage is outside the pages that were
        /// built.
        /// </summary>
        public void PostInitialize(StartGameResponse startGame, MachineEnvironment machineEnvironment,
            ISlotMarketRequestHelper requestHelper, Slot163Config config, int gemsCount)
        {
            _requestHelper = requestHelper;
            _config = config;
            _gemsCount = gemsCount;

            // The cast throws InvalidCastException if the environment is not a multi-engine one.
            MultiEngineMachineEnvironment env = (MultiEngineMachineEnvironment) machineEnvironment;
            _flyingObjectActivator = new Slot163FlyingObjectActivator(_bookRoot, machineEnvironment.Game,
                machineEnvironment.ResourceFactory, env.MultiReelEngines.ReelEngines.Cast<ReelEngine>().ToList().AsReadOnly(), FlyObjectName,
                config, machineEnvironment.SlotParams.SceneVersion);

            _actionActivatorProvider = new Slot125ActionActivatorProvider(machineEnvironment.Game.FramePulse);

            BookItem book = startGame.SpinResponse.GetBookFeature();
            InializeCurrentPageIndex(book);
            InitializePages(config);
            InitializeCardStates(book.pages);
            InitializeActiveCards();
            InitializeInactiveCards();
            UpdatePages(startGame.SpinResponse);
            UpdateGemsCount();
            UpdateActivePage();
            UpdateActiveCards();
            UpdateInactiveCards();
            UpdateWinText(0);
            SubscribeNavigationButtons();
            SubscribeCards();
            ShowTutorial(startGame);
        }

        /// <summary>
        /// Prev and next change only the viewed index. UpdateActivePage clamps it to the valid
        /// range and refreshes the buttons.
        /// </summary>
        private void SubscribeNavigationButtons()
        {
            _closeBtn.SubscribeOnClicked(ClosePopup);
            _prevBtn.SubscribeOnClicked(() =>
            {
                _currentPageIndex--;
                UpdateActivePage();
            });
            _nextBtn.SubscribeOnClicked(() =>
            {
                _currentPageIndex++;
                UpdateActivePage();
            });
            _outOfGemsTooltip.FindById("cont_button").SubscribeOnClicked(HideOutOfGems);
        }

        private void SubscribeCards()
        {
            ActivePage.SubscribeCards(OnCardClicked);
        }

        private void DisableAllCardsExceptFirst()
        {
            ActivePage.DisableAllCardsExceptFirst();
        }

        /// <summary>
        /// The tutorial is shown only when the server flags it and the player can afford a card. It
        /// locks navigation and leaves only the first unselected card touchable.
        /// </summary>
        private void ShowTutorial(StartGameResponse startGame)
        {
            if (startGame.SpinResponse.IsTutorialActive &&
                _requestHelper.IsEnoughGemsToBuyCard(_gemsCount))
            {
                EnableNavigation(false);
                DisableAllCardsExceptFirst();
                _isTutorialActive = true;
                _tutorial.PostStateMachineEvent("show");
            }
        }

        private void HideTutorial()
        {
            if (_isTutorialActive)
            {
                EnableNavigation(true);
                _isTutorialActive = false;
                _tutorial.PostStateMachineEvent("hide");
            }
        }

        private void UnsubscribeCards()
        {
            ActivePage.UnsubscribeCards();
        }

        /// <summary>
        /// Both indices are set to the server's page, so the view jumps back to the active page.
        /// </summary>
        private void InializeCurrentPageIndex(BookItem book)
        {
            _currentPageIndex = book.currentPage;
            _currentActivePageIndex = book.currentPage;
        }

        /// <summary>
        /// CardStates is indexed by page number, so the config needs one entry for each scene page.
        /// </summary>
        private void InitializePages(Slot163Config config)
        {
            for (int i = 0; i < _pageCount; i++)
            {
                GameComponent page = _bookRoot.FindById($"page{i}");
                GameComponent monster = page.FindById("monster");
                List<Slot163CardInfo> cards = CollectPageCards(page);

                Slot163PageInfo pageInfo = new Slot163PageInfo(i, page, monster, cards, config.MonsterBook.CardStates[i]);
                _pages.Add(pageInfo);
            }
        }

        /// <summary>
        /// Scans card_0, card_1 and so on, stopping at the first id that is missing, so a gap in
        /// the numbering hides every later card. For example, card_0 to card_5 give six cards with
        /// ids 0 to 5.
        /// </summary>
        private List<Slot163CardInfo> CollectPageCards(GameComponent page)
        {
            var cards = new List<Slot163CardInfo>();

            int i = 0;
            while (true)
            {
                GameComponent cardComponent = page.FindById($"card_{i}");
                if (cardComponent == null)
                    break;

                Slot163CardInfo card = new Slot163CardInfo(i);
                card.InitComponent(cardComponent);
                cards.Add(card);

                i++;
            }

            return cards;
        }

        private void InitializeCardStates(List<BookPage> pages)
        {
            _pages.ForEach(x => x.InitializeCardStates(pages));
        }

        private void InitializeActiveCards()
        {
            ActivePage.SetTouchable(true);
        }

        private void InitializeInactiveCards()
        {
            InactivePages.ForEach(x => x.SetTouchable(false));
        }

        private void UpdatePages(SpinResponse response)
        {
            BookItem book = response.GetBookFeature();
            _pages.ForEach(x => x.UpdatePage(book));
        }

        /// <summary>
        /// The price is checked against the local count, which already has pending purchases taken
        /// off. For example, with 50 gems and two cards priced 30, the first click leaves 20, and
        /// the second click shows the out-of-gems tooltip.
        /// </summary>
        private async void OnCardClicked(Slot163CardInfo card)
        {
            if (card.Price > _gemsCount)
            {
                ShowOutOfGems();
                return;
            }

            HideTutorial();

            // IsProcessing keeps UpdateActiveCards from redrawing this card while its request is
            // pending.
            card.IsProcessing = true;
            card.SetItemTouchable(false);
            _collectCounter++;
            SetGemsCount(_gemsCount - card.Price);
            UpdateGemsCount();
            UpdateActiveCards();
            EnableClose(false);
            EnableNavigation(false);

            // The gems were already taken off locally before this wait, so the display changes
            // before the server answers.
            await _semaphore.WaitAsync();

            if (_cancelAllRequests)
            {
                _semaphore.Release();
                return;
            }

            CollectResponse response = await _requestHelper.CollectItemAsync<CollectResponse>(card.Id, _cancellationTokenSource.Token);
            // A null response ends this click. The pending counter still has to be decremented,
            // and the permit released, so that other clicks can proceed.
            if (response == null)
            {
                _collectCounter--;
                if (_collectCounter == 0)
                {
                    EnableClose(true);
                    EnableNavigation(true);
                }
                _semaphore.Release();
                return;
            }

            if (IsCanceled)
                return;

            // After a free-spins win, queued clicks are blocked, and the gem count is replaced
            // with the server's value.
            if (response.freeSpinsWin)
            {
                _cancelAllRequests = true;
                SetGemsCount(response.gemsCount);
                UpdateGemsCount();
            }

            // The flags are combined with |=, so once any collect wins a bonus or free spins, the
            // flag stays true.
            IsBonusWin |= response.bonusWin;
            IsFreeSpinsWin |= response.freeSpinsWin;
            LastCollectResponse = response;

            card.IsSelected = true;
            card.SelectedId = response.itemId;

            _collectCounter--;
            // Only the last pending click syncs gems to the server's count and decides between
            // closing for a bonus and checking whether the page is complete.
            if (_collectCounter == 0)
            {
                EnableClose(true);
                EnableNavigation(true);
                SetGemsCount(response.gemsCount);

                if (IsBonusWin)
                    ClosePopupBeforeBonusGame();
                else
                    TryToSwitchToNextPage();
            }

            // The permit is released before the animations start, so the next queued request can
            // go out while this card animates.
            _semaphore.Release();

            UpdateGemsCount();
            UpdateActiveCards();
            if (response.freeSpinsWin)
                ClosePopupBeforeFreeSpins();

            WinAmount += response.collectWin;
            // The running total is captured here, so each fly callback shows the total as it stood
            // when this card was won. For example, wins of 100 and then 250 show 100 and then 350.
            double winAmountClosure = WinAmount;

            _flyingObjectActivator.Start(response.collectWin, card.RewardFlyHolder, () =>
            {
                UpdateWinText(winAmountClosure);
            });

            card.PostItemStateMachineEvent("win");
        }

        /// <summary>
        /// The flag stops repeated clicks on cards the player can't afford from posting "show"
        /// again.
        /// </summary>
        private void ShowOutOfGems()
        {
            if (_isOutOfGemsVisible)
            {
                return;
            }

            EnableNavigation(false);
            _isOutOfGemsVisible = true;
            _outOfGemsTooltip.PostStateMachineEvent("show");
        }

        private void HideOutOfGems()
        {
            EnableNavigation(true);
            _isOutOfGemsVisible = false;
            _outOfGemsTooltip.PostStateMachineEvent("hide");
        }

        private void UpdateGemsCount()
        {
            _gemsText.GetFormattedTextLine().Text = _gemsCount.ToCommaSeparatedString();
        }

        /// <summary>
        /// Clamps the viewed index, for example from 4 to 3 when there are 4 pages, and switches
        /// the book to that page. It sets each arrow to "up" or "dis". The locked sound plays when
        /// the viewed page is not the active page and is not fully collected.
        /// </summary>
        private void UpdateActivePage()
        {
            if (_currentPageIndex < 0)
                _currentPageIndex = 0;
            else if (_currentPageIndex >= _pageCount)
                _currentPageIndex = _pageCount - 1;

            _bookRoot.PostStateMachineEvent($"page{_currentPageIndex}");

            bool canMoveToPrevPage = _currentPageIndex > 0;
            bool canMoveToNextPage = _currentPageIndex < _pageCount - 1;
            _prevBtn.PostStateMachineEvent(canMoveToPrevPage ? "up" : "dis");
            _nextBtn.PostStateMachineEvent(canMoveToNextPage ? "up" : "dis");
            _prevBtn.SetIsTouchable(canMoveToPrevPage);
            _nextBtn.SetIsTouchable(canMoveToNextPage);

            if (_currentPageIndex != _currentActivePageIndex && !_pages[_currentPageIndex].IsAllCardsSelected())
            {
                _lockedPageSound.Play();
            }
        }

        private void UpdateActiveCards()
        {
            ActivePage.UpdateActiveCards(_gemsCount);
        }

        private void UpdateInactiveCards()
        {
            InactivePages.ForEach(x => x.UpdateInactiveCards());
        }

        /// <summary>
        /// Runs only when every card on the active page is selected. It fetches a new start-game
        /// response, sets gems from that response's additional-items feature, plays the monster
        /// animation and then rebuilds the popup for the new page.
        /// </summary>
        private async void TryToSwitchToNextPage()
        {
            if (IsCanceled)
                return;

            bool isAllCollected = ActivePage.IsAllCardsSelected();
            if (!isAllCollected)
                return;

            StartGameResponse startGame = await _requestHelper.GetStartGameResponseAsync();
            if (startGame == null)
                return;

            int changedGemsCount = startGame.SpinResponse.GetAdditionalItemsFeature();
            SetGemsCount(changedGemsCount);

            AbstractIntervalAction animation = ActivePage.GetMonsterAnimation();
            StartActionWithDelay(_config.MonsterBook.DelayForFinishAnimations, animation, () =>
            {
                SwitchToNextPage(startGame.SpinResponse);
            });
        }

        /// <summary>
        /// Called with 0 at start-up, so the win box animation plays only after the first win.
        /// </summary>
        private void UpdateWinText(double winAmount)
        {
            _winText.GetFormattedTextLine().Text = winAmount.ToCommaSeparatedString();

            if (winAmount > 0)
            {
                StartActionWithDelay(0, _winBoxAnimation.GetAnimation("show"), null);
            }
        }

        /// <summary>
        /// Repeats the page part of PostInitialize. The old active page's cards are unsubscribed
        /// before the index changes, so the click handler moves to the new active page.
        /// </summary>
        private void SwitchToNextPage(SpinResponse response)
        {
            BookItem book = response.GetBookFeature();
            UnsubscribeCards();
            InializeCurrentPageIndex(book);
            InitializeCardStates(book.pages);
            InitializeActiveCards();
            InitializeInactiveCards();
            UpdatePages(response);
            UpdateGemsCount();
            UpdateActivePage();
            UpdateActiveCards();
            UpdateInactiveCards();
            SubscribeCards();
        }

        /// <summary>
        /// Plays a sequence of the given leading delay, the animation and then a trailing
        /// DelayAfterAllCardsOpened delay. onDone runs after the trailing delay only if the popup
        /// has not been canceled.
        /// </summary>
        private void StartActionWithDelay(int delay, AbstractIntervalAction animation, Action onDone)
        {
            DelayAction delayAction = new DelayAction(_config.MonsterBook.DelayAfterAllCardsOpened);
            delayAction.Done += () =>
            {
                if (!IsCanceled)
                    onDone?.Invoke();
            };

            AbstractIntervalAction sequence = new SequenceInterval(
                new DelayAction(delay),
                animation,
                delayAction);

            _actionActivatorProvider.StartAction(sequence, null);
        }

        /// <summary>
        /// Closes the tooltip and locks every control and card, plays the start_fs "show"
        /// animation, and then closes the popup.
        /// </summary>
        private void ClosePopupBeforeFreeSpins()
        {
            HideOutOfGems();
            EnableClose(false);
            EnableNavigation(false);
            ActivePage.SetTouchable(false);
            AbstractIntervalAction animation = _startFsAnimation.GetAnimation("show");
            StartActionWithDelay(_config.MonsterBook.DelayForFinishAnimations, animation, () =>
            {
                ClosePopup();
            });
        }

        private void ClosePopupBeforeBonusGame()
        {
            EnableClose(false);
            EnableNavigation(false);
            AbstractIntervalAction animation = ActivePage.GetMonsterAnimation();
            StartActionWithDelay(_config.MonsterBook.DelayForFinishAnimations, animation, () =>
            {
                ClosePopup();
            });
        }

        private void EnableClose(bool e)
        {
            _closeBtn.SetIsTouchable(e);
        }

        private void EnableNavigation(bool e)
        {
            _prevBtn.SetIsTouchable(e);
            _nextBtn.SetIsTouchable(e);
        }

        /// <summary>
        /// Stops card clicks, queued requests, running actions and flying objects, and cancels the
        /// token so that any pending awaits stop. Then it passes the last collect's user level and
        /// status to the game session before closing.
        /// </summary>
        private void ClosePopup()
        {
            UnsubscribeCards();
            _cancelAllRequests = true;
            _actionActivatorProvider.Stop();
            _flyingObjectActivator.Stop();
            _cancellationTokenSource.Cancel();

            if (LastCollectResponse != null)
                _gameSession.UpdateData(LastCollectResponse.userLevel, LastCollectResponse.userStatus);

            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellationTokenSource.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only stores and publishes the count. UpdateGemsCount must still be called to refresh the
        /// text.
        /// </summary>
        private void SetGemsCount(int count)
        {
            _gemsCount = count;
            ((IEventPublisher)_eventAggregator).SendMessage(new Slot163Events.GemsCountChanged(count));
        }

        #endregion
    }

    /// <summary>
    /// Holds one book page: its scene components, its cards, and the config map from a selected
    /// card's SelectedId to the state event for that card's revealed side.
    /// </summary>
    internal class Slot163PageInfo
    {
        private readonly int _pageId;
        private readonly GameComponent _page;
        private readonly GameComponent _monster;
        private readonly IReadOnlyList<Slot163CardInfo> _cards;
        private readonly IReadOnlyDictionary<int, string> _cardStates;

        public int PageId => _pageId;

        public Slot163PageInfo(int pageId, GameComponent page, GameComponent monster,
            IReadOnlyList<Slot163CardInfo> cards, IReadOnlyDictionary<int, string> cardStates)
        {
            _pageId = pageId;
            _page = page;
            _monster = monster;
            _cards = cards;
            _cardStates = cardStates;
        }

        public void SubscribeCards(Action<Slot163CardInfo> onClicked)
        {
            _cards.ForEach(card => card.SubscribeItemClickAction(card, onClicked));
        }

        public void UnsubscribeCards()
        {
            _cards.ForEach(x => x.UnsubscribeItemClickAction());
        }

        public void SetTouchable(bool isTouchable)
        {
            _cards.ForEach(x => x.SetItemTouchable(isTouchable));
        }

        /// <summary>
        /// Needs at least one unselected card, because First throws InvalidOperationException if
        /// every card is selected.
        /// </summary>
        public void DisableAllCardsExceptFirst()
        {
            _cards.ForEach(x => x.SetItemTouchable(false));
            _cards.First(x => !x.IsSelected).SetItemTouchable(true);
        }

        /// <summary>
        /// Cards with IsProcessing set keep their current animation. Unaffordable cards are posted
        /// "dis", and affordable unselected cards are posted "up". Selected cards then have their
        /// revealed side redrawn.
        /// </summary>
        public void UpdateActiveCards(int gemsCount)
        {
            _cards.ForEach(x =>
            {
                x.SetPriceText(x.Price.ToCommaSeparatedString());
            });

            foreach (var card in _cards.Where(x => !x.IsProcessing))
            {
                card.PostItemStateMachineEvent("static");
                if (card.IsSelected)
                    card.PostItemStateMachineEvent("static");
                else if (card.Price > gemsCount)
                {
                    card.PostItemStateMachineEvent("dis");
                    card.SetItemTouchable(true); // для отображения tooltip при попытке купить
                }
                else
                    card.PostItemStateMachineEvent("up");
            }

            _cards.Where(x => x.IsSelected).ForEach(x => UpdateSelectedCard(x));
        }

        /// <summary>
        /// Unlike the active-page version, this redraws every card, including those still
        /// processing, and never marks a card as unaffordable.
        /// </summary>
        public void UpdateInactiveCards()
        {
            foreach (var card in _cards)
            {
                card.SetPriceText(card.Price.ToCommaSeparatedString());
                card.PostItemStateMachineEvent(card.IsSelected ? "static" : "up");
                UpdateSelectedCard(card);
            }
        }

        /// <summary>
        /// A selected card whose SelectedId has no entry in the config map keeps its side hidden.
        /// </summary>
        private void UpdateSelectedCard(Slot163CardInfo card)
        {
            if (!card.IsSelected)
                return;

            if (!_cardStates.ContainsKey(card.SelectedId))
                return;

            string currState = _cardStates[card.SelectedId];
            card.SetItemCardSideHidden(false);
            card.PostItemSideStateMachineEvent(currState);
        }

        public bool IsAllCardsSelected()
        {
            return _cards.All(x => x.IsSelected);
        }

        /// <summary>
        /// An unlocked page is shown as active with the monster in "default". A locked page that is
        /// fully collected is shown as active with the monster in "static". Any other page is shown
        /// as "dis".
        /// </summary>
        public void UpdatePage(BookItem book)
        {
            bool isActive = !book.pages[_pageId].locked;
            if (isActive || IsAllCardsSelected())
            {
                _page.PostStateMachineEvent("active");
                _monster.PostStateMachineEvent("default");
                _monster.PostStateMachineEvent(isActive ? "default" : "static");
            }
            else
            {
                _page.PostStateMachineEvent("dis");
                _monster.PostStateMachineEvent("default");
                _monster.PostStateMachineEvent("static");
            }
        }

        /// <summary>
        /// Uses the server page at index _pageId. For example, with selectedCardIndexes [2,5] and
        /// selectedCardIds [11,7], card 5 gets idx 1 and SelectedId 7, while card 3 gets idx -1, is
        /// not selected and gets SelectedId 0. Each card's price comes from cardPrices[card.Id].
        /// </summary>
        public void InitializeCardStates(List<BookPage> pages)
        {
            BookPage page = pages[_pageId];

            foreach (var card in _cards)
            {
                int idx = page.selectedCardIndexes.IndexOf(card.Id);

                card.Price = page.cardPrices[card.Id];
                card.IsSelected = idx >= 0;
                card.SelectedId = idx < 0 ? 0 : page.selectedCardIds[idx];
                card.IsProcessing = false;
            }
        }

        public AbstractIntervalAction GetMonsterAnimation()
        {
            return _monster.GetAnimation("anim");
        }
    }
}
