/*
 * Shows a marketing message in the inbox as a single frame with no slide animation. It passes all
 * its inputs unchanged to MarketingAreaBase, and both Init and UpdatePlaceItem refresh the price
 * text through ActionSetPriceCoins and redraw the central place item.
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
    public class InboxMarketingArea : MarketingAreaBase
    {
        public InboxMarketingArea(Game game, UserMessage message, UserMessage linkedMessage, Task<IPaymentPage> paymentPageTask,
            IDralevoController totalRewardController, LoadImageHelper loadImageHelper, WebImageLoader webImageLoader) :
            base(game, message, linkedMessage, paymentPageTask, totalRewardController, loadImageHelper, webImageLoader)
        {
        }

        /// <summary>
        /// The index, swipe direction and neighbour callback are all ignored; the central frame is
        /// redrawn in place at once.
        /// </summary>
        public override void UpdatePlaceItem(int currentItem, SwipeDirection direction, Action updateLastFrame)
        {
            ActionSetPriceCoins?.Invoke();
            UpdateFrame(_mcaUiControl.PlaceItem);
        }

        public override void Init(int currentItem)
        {
            // Skips all work once the sprite has been disposed; Sprite is read directly, so it
            // must have been set by a successful load before Init runs.
            if (Sprite.IsDisposed)
            {
                return;
            }
            ActionSetPriceCoins?.Invoke();
            UpdateFrame(_mcaUiControl.PlaceItem);
        }
    }
}
