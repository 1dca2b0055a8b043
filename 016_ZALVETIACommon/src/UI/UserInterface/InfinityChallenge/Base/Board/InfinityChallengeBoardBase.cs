/*
 * Abstract base for an infinity challenge board control. Derived boards supply the scene root, the
 * avatar and mission-card holders and the board type, and they implement the start, progress and
 * finish states and the card-opening animations. The spot list starts empty, and derived classes
 * fill it through the protected setter. BoardMissionCardClicked relays mission card clicks to
 * subscribers. The music hooks do nothing unless they are overridden.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board
{
    public abstract class InfinityChallengeBoardBase : UiControl, IInfinityChallengeBoardUiControl, IBackgroundSound
    {
        public abstract AbstractNode RootNode { get; }
        /// <summary>
        /// Starts as an empty list. InfinityChallengeDynamicBoardBase indexes it by spot id, so a
        /// derived board must fill it before spots are initialized.
        /// </summary>
        public IList<ControlNode> Spots { get; protected set; } = new List<ControlNode>();
        public abstract ContainerNode UserAvatarHolder { get; }
        public abstract ContainerNode MissionCardHolder { get; }
        public event Action MissionCardClicked;
        public abstract InfinityChallengeBoardType BoardType { get; }
        public abstract void ActivateStartState();
        public abstract System.Threading.Tasks.Task ActivateFinishState();
        public abstract void ActivateProgressState();
        public abstract System.Threading.Tasks.Task OpenRewardCardAsync();
        public abstract System.Threading.Tasks.Task OpenMissionCardAsync();

        protected InfinityChallengeBoardBase(AbstractNode node) : base(node)
        {
        }

        public void BoardMissionCardClicked()
        {
            // With no subscriber the click is ignored, because of the null-conditional invoke.
            MissionCardClicked?.Invoke();
        }

        /// <summary>
        /// Does nothing unless a derived board overrides it; the same holds for StopMusic.
        /// </summary>
        public virtual void PlayMusic()
        {
        }

        public virtual void StopMusic()
        {
        }
    }
}
