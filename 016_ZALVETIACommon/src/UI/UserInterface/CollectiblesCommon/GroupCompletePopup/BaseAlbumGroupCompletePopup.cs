/*
 * Abstract contract for the group-complete popups, from which both classes here derive. Subclasses
 * fill the two protected action tables and implement the setters a caller uses for name, reward,
 * remaining count, visibility and animation states. Orientation is fixed to Landscape.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupCompletePopup
{
    public abstract class BaseAlbumGroupCompletePopup : PopupV3Layout<Unit>
    {
        #region stateCollections

        /// <summary>
        /// Statue actions are found by list index and group actions by set-id key. Both stay null
        /// until a subclass assigns them.
        /// </summary>
        protected List<System.Action> _statueState;
        protected Dictionary<int, System.Action> _groupIconStates;
        #endregion stateCollections

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        protected BaseAlbumGroupCompletePopup(ContainerNode node) : base(node)
        {
        }

        protected abstract void CollectPrizeBtnOnClicked();

        public abstract void InitializeInitialAnimationStates(int firstAlbumSetId);

        public abstract void SetGroupName(string groupName);

        public abstract void SetCountOfRemainingGroups(int count);

        public abstract void SetActsToGoTextVisibility(bool isVisible);

        public abstract void SetInitialAnimation(int groupId);

        public abstract void SetStatueState(int state);

        public abstract void SetGroupReward(double reward, double multiplier);
    }
}
