using System;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Renderers;
using ReelsEngine.V2ToV3Migration;

namespace Slots.Common.UI.Store
{
    /// <summary>
    /// An item of a slot's store, bound to its scene object: the price text, the item's side (its face, shown once
    /// bought), the holder its reward flies from and the button that buys it, each found by the machine's item.
    /// </summary>
    public abstract class AbstractSlotStoreItem
    {
        private Action _clickAction;

        protected AbstractSlotStoreItem(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public GameComponent Root { get; private set; }

        public GameComponent ItemSide { get; private set; }

        public GameComponent RewardFlyHolder { get; private set; }

        public GameComponent ActionButton { get; private set; }

        private ITextRenderer _priceText;

        public void InitComponent(GameComponent rootSceneObject)
        {
            Root = rootSceneObject;
            _priceText = GetPriceText(rootSceneObject);
            ItemSide = GetItemSide(rootSceneObject);
            RewardFlyHolder = GetFlyHolder(rootSceneObject);
            ActionButton = GetActionButton(rootSceneObject);
        }

        protected abstract ITextRenderer GetPriceText(GameComponent rootSceneObject);

        protected abstract GameComponent GetItemSide(GameComponent rootSceneObject);

        protected abstract GameComponent GetFlyHolder(GameComponent rootSceneObject);

        protected abstract GameComponent GetActionButton(GameComponent rootSceneObject);

        public void SetPriceText(string text) => _priceText.Text = text;

        public void SetItemTouchable(bool isTouchable) => ActionButton.SetIsTouchable(isTouchable);

        public void PostItemStateMachineEvent(string eventId) => Root.PostStateMachineEvent(eventId);

        public void PostItemSideStateMachineEvent(string eventId) => ItemSide.PostStateMachineEvent(eventId);

        /// <summary>The button's click hands the item to the action (one action at a time).</summary>
        public void SubscribeItemClickAction<T>(T item, Action<T> onClicked) where T : AbstractSlotStoreItem
        {
            UnsubscribeItemClickAction();
            _clickAction = () => onClicked(item);
            ActionButton.SubscribeOnClicked(_clickAction);
        }

        public void UnsubscribeItemClickAction()
        {
            if (_clickAction == null)
                return;
            ActionButton.UnsubscribeOnClicked(_clickAction);
            _clickAction = null;
        }
    }
}
