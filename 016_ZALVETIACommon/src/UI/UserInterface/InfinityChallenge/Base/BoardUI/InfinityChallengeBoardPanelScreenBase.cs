/*
 * Abstract popup base for an infinity challenge board screen. It turns the public screen
 * operations into calls on abstract visual hooks supplied by a concrete screen, covering buttons,
 * wheel, arrow, tooltip and toaster states. InitializeHolders places the board and wheel nodes,
 * and InitializeAsync sets the skip card count. The wheel methods pair up as show and hide for the
 * container and value, and as rotate and stop states for the buttons. Close raises
 * CloseButtonClicked instead of closing directly, and OnNavigateBack always returns true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Scene.V3;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI
{
    public abstract class InfinityChallengeBoardPanelScreenBase : 
        PopupV3Layout<InfinityChallengeBoardCloseParams>, 
        IInfinityChallengeBoardPanelScreen {
        
        protected abstract ControlNode BoardHolder { get; }
        protected abstract ContainerNode WheelHolder { get; }
        protected abstract ControlNode WheelContainer { get; }

        /// <summary>
        /// Subclasses declare and raise the button events. Only CloseButtonClicked lives here, and
        /// Close raises it.
        /// </summary>
        public abstract event Action MapButtonClicked;
        public abstract event Action SpinButtonClicked;
        public abstract event Action StopButtonClicked;
        public abstract event Action TutorialButtonClicked;
        public abstract event Action BuySkipCardClicked;
        public event Action CloseButtonClicked;

        /// <summary>
        /// Toaster is null unless a subclass overrides it, and ToasterShow and ToasterHide do
        /// nothing by default.
        /// </summary>
        protected virtual ControlNode Toaster { get; }
        protected abstract bool IsToasterShowed { get; }
        protected abstract bool IsToasterHidden { get; }

        public abstract AbstractNode Node { get; }
        public virtual int StepNumber { get; set; }
        public virtual int PlayersPercentage { get; set; }

        protected abstract void CommonSkipNotificationIncrease();
        protected abstract void SetSkipNotificationText(string text);
        protected abstract void SetArrowValue(string text);
        protected abstract void SetWedgeValue(string text);
        protected abstract void GetToFinishArrowOn();
        protected abstract void EnableButtonState();
        protected abstract void DisableButtonState();
        protected abstract void WheelButtonStop();
        protected abstract void WheelButtonSpin();
        protected abstract void TooltipSkipShow();
        protected abstract void TooltipSkipHide();
        protected abstract Task ShowWheelContainer();
        protected abstract Task HideWheelContainer();
        protected abstract Task HideWedgeValue();
        protected abstract Task ShowWedgeValue();
        public abstract Task ShowValueAnimation();
        public abstract void UpdateWheelValue(int segmentId);
        public abstract void DisabledSpinTooltipOff();
        public abstract void DisabledSpinTooltipOn();
        public abstract void SpinButtonDis();
        public abstract void SpinButtonUp();
        public abstract void GetToFinishArrowOff();
        public abstract void StopButtonUp();
        public abstract void StopButtonDis();

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        protected InfinityChallengeBoardPanelScreenBase(ContainerNode node) : base(node) { }

        protected virtual void ToasterShow() { }

        protected virtual void ToasterHide() { }

        public virtual Task SetUserProgress(int remaining, int initial) => Task.CompletedTask;
        
        public virtual void UpdateMultiplierPromoTimer(DateTime endTime, double multiplier) { }

        public virtual Task InitializeAsync(InfinityChallengeBoardPanelScreenParams initParams) {
            // A missing SkipCardsInfo shows "0". initParams itself has to be non-null.
            SetSkipNotificationText(initParams.SkipCardsInfo?.CardCount.ToString() ?? "0");
            return Task.CompletedTask;
        }

        public virtual Task InitializeRewardAsync(
            InfinityReward infinityReward,
            List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls,
            bool isGrandReward = false) {
            // The base version does not display the reward. It only disposes every badge passed
            // in, so an override that skips base has to handle those badges itself. A null list
            // throws.
            foreach (var item in itemBadgeUiControls) {
                item.Dispose();
            }

            return Task.CompletedTask;
        }

        public override bool OnNavigateBack() {
            return true;
        }

        public void UpdateSkipMissionCardsCount(int cardsCount) {
            // The increase animation hook runs before the new count text is set.
            CommonSkipNotificationIncrease();
            SetSkipNotificationText(cardsCount.ToString());
        }

        public void DisableAllButton() => DisableButtonState();

        public void EnableAllButton() => EnableButtonState();
        
        public Task ShowWheelAsync() => ShowWheelContainer();

        public void ShowArrow(int remainSpots) {
            // Zero or a negative count leaves the arrow as it was, including an arrow already
            // shown. A count of 3 shows "3", formatted with the invariant culture.
            if (remainSpots > 0) {
                SetArrowValue(remainSpots.ToString(CultureInfo.InvariantCulture));
                GetToFinishArrowOn();
            }
        }

        public Task HideWheelAsync() {
            // Hiding the wheel re-enables the buttons that ActiveRotateWheelState disabled and
            // turns the finish arrow off before the container hide starts.
            EnableButtonState();
            GetToFinishArrowOff();
            return HideWheelContainer();
        }

        public Task HideValueAsync() => HideWedgeValue();

        public Task ShowValueAsync(int segmentId) {
            SetWedgeValue(segmentId.ToString());
            return ShowWedgeValue();
        }
        
        public void ActiveRotateWheelState() {
            // The wedge text is cleared first, then StopButtonDis, WheelButtonStop and
            // DisableButtonState run in that order while the wheel turns.
            SetWedgeValue(string.Empty);
            StopButtonDis();
            WheelButtonStop();
            DisableButtonState();
        }

        public void ActiveStopWheelState() {
            // The other buttons are not re-enabled here. HideWheelAsync does that.
            SpinButtonUp();
            WheelButtonSpin();
        }

        public void ShowSkipTooltip(bool show) {
            if (show) {
                TooltipSkipShow();
            } else {
                TooltipSkipHide();
            }
        }

        public void ShowToaster() {
            // ToasterShow runs only when IsToasterShowed is true, and the subclass defines what
            // that flag reports.
            if (!IsToasterShowed) {
                return;
            }

            ToasterShow();
        }

        public void HideToaster() {
            // ToasterHide runs only while IsToasterHidden is false.
            if (IsToasterHidden) {
                return;
            }
            
            ToasterHide();
        }

        /// <summary>
        /// The buy skip card states, the price update and the spin result states below are empty
        /// hooks that a subclass may override.
        /// </summary>
        public virtual void BuySkipCardRegularState() { }

        public virtual void BuySkipCardDefaultState() { }

        public virtual void BuySkipCardSaleState() { }

        public virtual void UpdateBuySkipCardPrice(double price) { }

        public virtual void SpinStatesFinished() { }
        public virtual void SpinStatesGotReward() { }
        public virtual void SpinStatesTh() { }
        public virtual void SpinStatesSt() { }
        public virtual void SpinStatesNd() { }
        public virtual void SpinStatesRd() { }

        public override void Close() {
            // base.Close is not called, so the handler of CloseButtonClicked decides how the popup
            // goes away. With no subscriber, nothing happens.
            CloseButtonClicked?.Invoke();
        }

        public void InitializeHolders(AbstractNode boardNode, AbstractNode wheelNode) {
            // BoardHolder and WheelHolder come from the subclass and have to be non-null when this
            // runs.
            BoardHolder.AddChild(boardNode);
            WheelHolder.AddChild(wheelNode);
        }
    }
}
