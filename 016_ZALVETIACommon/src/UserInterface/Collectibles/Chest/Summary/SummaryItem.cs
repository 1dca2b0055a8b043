using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.Model.Collectibles.Models;

namespace ZALVETIA.Common.UserInterface.Collectibles.Chest.Summary
{
    /// <summary>
    /// One slot of a chest's summary page: a card (its picture, name, stars and "new" badge) or
    /// coins (their amount, which a coins card carries as its name).
    /// </summary>
    public class SummaryItem
    {
        private readonly ControlNode _item;
        private readonly ControlNode _newBadge;
        private readonly ControlNode _ratingStates;
        private readonly MultilineBitmapTextNode _itemName;
        private readonly MultilineBitmapTextNode _coinsText;

        public SummaryItem(ControlNode item, ControlNode newBadge, ControlNode ratingStates, ContainerNode itemHolder,
            MultilineBitmapTextNode itemName, MultilineBitmapTextNode coinsText)
        {
            _item = item;
            _newBadge = newBadge;
            _ratingStates = ratingStates;
            SummaryItemHolder = itemHolder;
            _itemName = itemName;
            _coinsText = coinsText;
        }

        /// <summary>
        /// Where the card's picture is put.
        /// </summary>
        public ContainerNode SummaryItemHolder { get; }

        public void SetSummaryInfo(CollectedCardInfo card)
        {
            if (card.CardType == CardType.Coins)
            {
                _item.StateMachine.SendEvent("coins");
                _coinsText.TextRenderer.Text = card.CardName;
                _ratingStates.StateMachine.SendEvent("hideStar");
                _newBadge.StateMachine.SendEvent("hideBadge");
                return;
            }
            _item.StateMachine.SendEvent("item");
            _itemName.TextRenderer.Text = card.CardName;
            _ratingStates.StateMachine.SendEvent(card.Rareness <= 0 ? "hideStar" : card.Rareness == 1 ? "1star" : card.Rareness + "stars");
            _newBadge.StateMachine.SendEvent(card.IsNew ? "showBadge" : "hideBadge");
        }
    }
}
