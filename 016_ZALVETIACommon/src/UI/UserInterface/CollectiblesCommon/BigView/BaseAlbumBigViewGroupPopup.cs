using Evtero.Scene.V3;
using Evtero;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BigView
{
    /// <summary>
    /// Large popup for a whole group of sets: its name, its description, its background, and the
    /// group's view placed in the holder that each popup names. An uncompleted group keeps its
    /// character hidden.
    /// </summary>
    public abstract class BaseAlbumBigViewGroupPopup : PopupV3Layout<Unit>
    {
        protected BaseAlbumBigViewGroupPopup(ContainerNode node)
            : base(node)
        {
        }

        protected abstract ContainerNode GetBigViewHolder();

        public abstract void SetGroupName(string name);

        public abstract void SetGroupDescription(string description);

        public abstract void SetHiddenCharacterState();

        /// <summary>
        /// Popups with one background for every group keep it.
        /// </summary>
        public virtual void SetupGroupBackground(int setGroupId)
        {
        }

        public void Initialize(int setGroupId, string name, string description, bool isCompleted, AbstractNode groupView)
        {
            SetGroupName(name);
            SetGroupDescription(description);
            SetupGroupBackground(setGroupId);
            if (!isCompleted)
            {
                SetHiddenCharacterState();
            }
            if (groupView != null)
            {
                GetBigViewHolder().AddChild(groupView);
            }
        }
    }
}
