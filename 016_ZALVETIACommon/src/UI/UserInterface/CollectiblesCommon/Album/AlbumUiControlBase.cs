using System;
using System.Collections.Generic;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Album
{
    /// <summary>
    /// An album page whose sets are shown in slots and whose groups of sets are shown one a page.
    /// Pages and groups are numbered from 1, slots (set ids) from 0. The page reports its clicks;
    /// whoever drives it answers with ShowPage, ShowSet and the lock and state updates.
    /// </summary>
    public abstract class AlbumUiControlBase : UiControl
    {
        protected List<MultilineBitmapTextNode> SetNames;
        protected List<BitmapTextNode> NewCounterText;
        protected List<Action> NewCounterEnabledStates;
        protected List<Action> NewCounterDisabledStates;
        protected List<BitmapTextNode> ItemCounts;
        protected List<Action> CollectedStates;
        protected List<Action> ShowCompleteBadge;
        protected List<Action> ShowCompleteWithNewBadges;

        /// <summary>
        /// Dots transitions keyed by from-page * 10 + to-page.
        /// </summary>
        protected Dictionary<int, Action> DotsAnimations;
        protected Dictionary<int, Action> AlbumPages;
        protected Dictionary<int, Action> NavDotsStates;

        /// <summary>
        /// A page (group) is asked for: by the arrows, a dot or the driver.
        /// </summary>
        public event Action<int> PageRequested;
        /// <summary>
        /// A set's slot was clicked: its slot from 1 and the current page.
        /// </summary>
        public event Action<int, int> SetClicked;
        public event Action<bool> MiniGameClicked;
        public event Action PageShowed;
        public event Action HeroShowed;

        protected AlbumUiControlBase(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public int CurrentPage { get; private set; } = 1;

        public int PagesCount => NavDotsStates?.Count ?? 0;

        public abstract ContainerNode StarConverterTooltipHolder { get; }

        protected abstract WidgetNode GetSwipeArea();
        protected abstract ContainerNode GetTooltipHolder();

        protected abstract void InitializeGroupButtons();
        protected abstract void InitializeKingdomButtons();
        protected abstract void InitializeNewCounters();
        protected abstract void InitializeItemsCounters();
        protected abstract void InitializeCompleteStates();
        protected abstract void InitializeSlider();
        protected abstract void InitializePages();

        protected abstract void ShowArrowLeftState();
        protected abstract void ShowArrowLeftDisabledState();
        protected abstract void ShowArrowRightState();
        protected abstract void ShowArrowRightDisabledState();
        protected abstract void ShowNewItemsAmount(int setId, int newItemsCount);
        protected abstract void ShowNewItemsEnabledState(int setId);
        protected abstract void ShowNewItemsDisabledState(int setId);
        protected abstract void SetItemsCountInternal(int setId, string text);
        protected abstract void SetNameOfSetInternal(int setId, string setName);
        protected abstract void SetGroupCollectedState(int setId, bool isCompleted);
        protected abstract void ShowSetCollectedState(int setId);
        protected abstract void ShowSetNotCollectedBadge(int setId);
        protected abstract void ShowSetWithNewItemsCollectedState(int setId);

        public abstract void UpdateStarConvertorLockIcon(bool isStarConverterAvailable);
        public abstract void ShowStarConverterLockAnimation();
        public abstract void UpdateMainPageLockState(bool isSetsGroupOpen);
        public abstract void SetMiniGameButtonState(bool enabled);
        public abstract void UpdateSetsGroupOpenState(List<int> groupIds);
        public abstract void InitPageAnimation(int currentPageId);
        public abstract void ChangePageAnimation(int currentPageId, int nextPageId, bool isNextSetsGroupOpened);
        public abstract void HidePageAnimation(int currentPageId);

        /// <summary>
        /// Pages without a hero layer keep no hero lock.
        /// </summary>
        public virtual void UpdateHeroLockState(bool isSetsGroupOpen)
        {
        }

        /// <summary>
        /// Pages without a completion mark show nothing for a completed group.
        /// </summary>
        public virtual void UpdateSetsGroupCompletedState(int groupId)
        {
        }

        /// <summary>
        /// Opens the album on a page without a transition.
        /// </summary>
        public void ShowFirstPage(int pageId, bool isSetsGroupOpen)
        {
            CurrentPage = pageId;
            if (NavDotsStates.TryGetValue(pageId, out Action dots))
            {
                dots();
            }
            ShowAlbumPage(pageId);
            UpdateArrows();
            UpdateMainPageLockState(isSetsGroupOpen);
            UpdateHeroLockState(isSetsGroupOpen);
            InitPageAnimation(pageId);
        }

        /// <summary>
        /// Moves to another page: the dots run their transition (or jump to the page's state where
        /// the two pages are not neighbours) and the page runs its change animation.
        /// </summary>
        public void ShowPage(int pageId, bool isSetsGroupOpen)
        {
            if (pageId == CurrentPage || !NavDotsStates.ContainsKey(pageId))
            {
                return;
            }
            if (DotsAnimations.TryGetValue(CurrentPage * 10 + pageId, out Action transition))
            {
                transition();
            }
            else
            {
                NavDotsStates[pageId]();
            }
            int previousPage = CurrentPage;
            CurrentPage = pageId;
            ShowAlbumPage(pageId);
            UpdateArrows();
            ChangePageAnimation(previousPage, pageId, isSetsGroupOpen);
        }

        public void Hide()
        {
            HidePageAnimation(CurrentPage);
        }

        /// <summary>
        /// Shows one set of the current page: its name, its collected items of all, its new items
        /// and whether it is complete.
        /// </summary>
        public void ShowSet(int setId, string setName, int collectedCount, int totalCount, int newItemsCount)
        {
            if (setId < SetNames.Count)
            {
                SetNameOfSetInternal(setId, setName);
            }
            SetItemsCountInternal(setId, $"{collectedCount}/{totalCount}");
            bool isCompleted = collectedCount >= totalCount;
            SetGroupCollectedState(setId, isCompleted);
            if (!isCompleted)
            {
                ShowSetNotCollectedBadge(setId);
            }
            else if (newItemsCount > 0)
            {
                ShowSetWithNewItemsCollectedState(setId);
            }
            else
            {
                ShowSetCollectedState(setId);
            }
            if (newItemsCount > 0)
            {
                ShowNewItemsAmount(setId, newItemsCount);
                ShowNewItemsEnabledState(setId);
            }
            else
            {
                ShowNewItemsDisabledState(setId);
            }
        }

        protected void OnNextPageClicked()
        {
            if (CurrentPage < PagesCount)
            {
                PageRequested?.Invoke(CurrentPage + 1);
            }
        }

        protected void OnPrevPageClicked()
        {
            if (CurrentPage > 1)
            {
                PageRequested?.Invoke(CurrentPage - 1);
            }
        }

        protected void OnSetsGroupClicked(int groupId)
        {
            if (groupId != CurrentPage)
            {
                PageRequested?.Invoke(groupId);
            }
        }

        protected void OnSetOnPageClicked(int slot)
        {
            SetClicked?.Invoke(slot, CurrentPage);
        }

        protected void OnMiniGameClicked(bool isEnabled)
        {
            MiniGameClicked?.Invoke(isEnabled);
        }

        protected void OnPageShowed()
        {
            PageShowed?.Invoke();
        }

        protected void OnHeroShowed()
        {
            HeroShowed?.Invoke();
        }

        private void ShowAlbumPage(int pageId)
        {
            if (AlbumPages.TryGetValue(pageId, out Action page))
            {
                page();
            }
        }

        private void UpdateArrows()
        {
            if (CurrentPage > 1)
            {
                ShowArrowLeftState();
            }
            else
            {
                ShowArrowLeftDisabledState();
            }
            if (CurrentPage < PagesCount)
            {
                ShowArrowRightState();
            }
            else
            {
                ShowArrowRightDisabledState();
            }
        }
    }
}
