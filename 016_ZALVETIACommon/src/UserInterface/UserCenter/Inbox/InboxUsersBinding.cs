/*
 * Builds checkable user cells for the inbox's friends and invites lists. Each cell comes from the
 * supplied function, and its check box changes go to the subclass's OnCheckBoxStateChanged, which
 * raises that subclass's typed event. Profile details clicks from every cell are re-raised as this
 * binding's one UserProfileDetailsButtonClicked. SetDataOverride hands each cell its CheckboxItem,
 * which the cell keeps for later clicks.
 */
using System;
using Evtero.MVC;
using Slots.Common.Authentication;
using Slots.Common.Friends;
using Slots.Common.Items;
using Slots.Common.Screen;
using Index = Evtero.MVC.Index;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Makes the cells of a checkable users list with the given function and hands on their clicks.
    /// </summary>
    public abstract class InboxUsersBinding<T> : SimpleDataViewBinding<InboxUsersUiControl<T>, CheckboxItem<T>>
    {
        /// <summary>
        /// Called once for each cell the base binding asks to create.
        /// </summary>
        private readonly Func<InboxUsersUiControl<T>> _itemFunc;

        protected InboxUsersBinding(Func<InboxUsersUiControl<T>> itemFunc)
        {
            _itemFunc = itemFunc;
        }

        public event Action<T> UserProfileDetailsButtonClicked;

        /// <summary>
        /// Each subclass turns a check change into its own event, so the gifts and invite lists
        /// report through separately named events.
        /// </summary>
        protected abstract void OnCheckBoxStateChanged(T data, bool state);

        protected override InboxUsersUiControl<T> CreateSceneItem()
        {
            var item = _itemFunc();
            // Subscribed once per created cell, so a reused cell keeps reporting through this
            // binding without subscribing again.
            item.CheckBoxStateChanged += OnCheckBoxStateChanged;
            item.UserProfileDetailsButtonClicked += user => UserProfileDetailsButtonClicked?.Invoke(user);
            return item;
        }

        protected override void SetDataOverride(InboxUsersUiControl<T> view, CheckboxItem<T> data, Index index)
        {
            // The cell stores the item, so a later check change updates that same CheckboxItem.
            view.SetData(data);
        }
    }

    /// <summary>
    /// The gifts tab's list of the user's game friends.
    /// </summary>
    public class GameFriendsBinding : InboxUsersBinding<IGameFriend>
    {
        public GameFriendsBinding(Func<InboxUsersUiControl<IGameFriend>> itemFunc)
            : base(itemFunc)
        {
        }

        public event Action<IGameFriend, bool> FriendsSceneItemCheckBoxStateChanged;

        protected override void OnCheckBoxStateChanged(IGameFriend data, bool state)
        {
            // The cell has already set the item's IsChecked before this is raised.
            FriendsSceneItemCheckBoxStateChanged?.Invoke(data, state);
        }
    }

    /// <summary>
    /// The invite tab's list of users who can be invited.
    /// </summary>
    public class InviteableUsersBinding : InboxUsersBinding<IUser>
    {
        public InviteableUsersBinding(Func<InboxUsersUiControl<IUser>> itemFunc)
            : base(itemFunc)
        {
        }

        public event Action<IUser, bool> InvitesSceneItemCheckBoxStateChanged;

        protected override void OnCheckBoxStateChanged(IUser data, bool state)
        {
            InvitesSceneItemCheckBoxStateChanged?.Invoke(data, state);
        }
    }
}
