/*
 * Shows a lobby marketing message in a carousel that slides left or right between items.
 * UpdatePlaceItem starts the slide and finishes the update in a one-shot callback; Init sets the
 * page indicator and fills the centre and right slots without animation; the two neighbour helpers
 * redraw a side slot.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Input;
using Slots.Common.API.Model.LobbyService.InApp;
using Slots.Common.Images;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Managers.TotalRewardSocial;
using Slots.Common.Models;

#pragma warning disable CS4014 // Так как этот вызов не ожидается, выполнение существующего метода продолжается до тех пор, пока вызов не будет завершен

namespace ZALVETIA.Common.UserInterface.Lobby.InApp
{
    public class LobbyMarketingArea : MarketingAreaBase
    {
        public LobbyMarketingArea(Game game, UserMessage message, UserMessage linkedMessage, Task<IPaymentPage> paymentPageTask,
            IDralevoController totalRewardController, LoadImageHelper loadImageHelper, WebImageLoader webImageLoader) :
            base(game, message, linkedMessage, paymentPageTask, totalRewardController, loadImageHelper, webImageLoader)
        {
        }

        /// <summary>
        /// The callback is subscribed to both side states before the slide starts, so whichever
        /// state is entered runs it on Done; it first removes itself from both, so it fires once
        /// and does not pile up over later swipes.
        /// </summary>
        public override void UpdatePlaceItem(int currentItem, SwipeDirection direction, Action updateLastFrame)
        {
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            Action callback = null;
            callback += () =>
            {
                _mcaUiControl.RightState.EnterAction.Done -= callback;
                _mcaUiControl.LeftState.EnterAction.Done -= callback;
                _mcaUiControl.IndicateCurrent(currentItem);
                ActionSetPriceCoins?.Invoke();
                UpdateFrame(_mcaUiControl.PlaceItem);
                _mcaUiControl.PlaceItemCenterState();
                updateLastFrame?.Invoke();   //перезапись соседнего элемента
            };
            _mcaUiControl.RightState.EnterAction.Done += callback;
            _mcaUiControl.LeftState.EnterAction.Done += callback;

            // Any direction other than Right, including Left, plays the left slide.
            if (direction == SwipeDirection.Right)
            {
                _mcaUiControl.PlaceItemRightState();
            }
            else
            {
                _mcaUiControl.PlaceItemLeftState();
            }
        }

        public override void Init(int currentItem)
        {
            if (Sprite.IsDisposed)
            {
                return;
            }
            _mcaUiControl.IndicateCurrent(currentItem);
            ActionSetPriceCoins?.Invoke();
            UpdateRightPlaceItem();
            UpdateFrame(_mcaUiControl.PlaceItem);
        }

        public void UpdateRightPlaceItem()
        {
            UpdateFrame(_mcaUiControl.RightPlaceItem);
        }
        public void UpdateLeftPlaceItem()
        {
            UpdateFrame(_mcaUiControl.LeftPlaceItem);
        }
    }
}
