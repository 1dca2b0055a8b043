using System;
using Evtero.Scene.V3;
using Slots.Common.Items;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// A cell of the inbox's friends and invites lists: one user with a check box and a profile
    /// details button. The cell keeps the item it shows and reports its user with each click.
    /// </summary>
    public abstract class InboxUsersUiControl<T> : ScrollItemUiControl
    {
        protected InboxUsersUiControl(AbstractNode root)
            : base(root)
        {
        }

        public CheckboxItem<T> Item { get; private set; }

        public event Action<T, bool> CheckBoxStateChanged;

        public event Action<T> UserProfileDetailsButtonClicked;

        public void SetData(CheckboxItem<T> item)
        {
            Item = item;
            ShowData(item);
        }

        /// <summary>
        /// Shows the item's user and check mark in the cell's nodes.
        /// </summary>
        protected abstract void ShowData(CheckboxItem<T> item);

        /// <summary>
        /// The check mark goes on the shown item first, so the list's selection reads it.
        /// </summary>
        protected void OnCheckBoxClicked(bool state)
        {
            Item.IsChecked = state;
            CheckBoxStateChanged?.Invoke(Item.Data, state);
        }

        protected void OnUserProfileDetailsButtonClicked()
        {
            UserProfileDetailsButtonClicked?.Invoke(Item.Data);
        }
    }
}
