/*
 * Base for a map location control that holds one button per board type. InitializeData sends each
 * button a state-machine event chosen from ButtonsStates. When the location is completed, every
 * button gets the Completed entry. Otherwise each button gets the entry for its board's progress
 * status, or Locked when the board or its progress is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.Model.Challenges.Infinity;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location
{
    public abstract class LocationUiControlBase : UiControl, ILocationUiControl
    {
        public abstract ContainerNode Node { get; }
        /// <summary>
        /// Derived classes must map Completed, Locked and every progress status that can occur. A
        /// missing key throws in InitializeData.
        /// </summary>
        protected IDictionary<InfinityChallengeStatus, string> ButtonsStates = new Dictionary<InfinityChallengeStatus, string>();
        public abstract event Action OnBoardClicked;
        public abstract event Action MapShowed;
        public IDictionary<InfinityChallengeBoardType, ButtonNode> BoardButtons = new Dictionary<InfinityChallengeBoardType, ButtonNode>();

        protected LocationUiControlBase(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Throws when no button was registered for the board type.
        /// </summary>
        public ButtonNode GetBoardButton(InfinityChallengeBoardType boardType)
        {
            return BoardButtons[boardType];
        }

        public virtual void InitializeData(InfinityChallengeLocation locationInfo)
        {
            foreach (var boardButton in BoardButtons)
            {
                string newState;
                // A null location takes the else branch, and its board lookup yields null too, so
                // every button gets the Locked state.
                if (locationInfo?.Status == InfinityChallengeStatus.Completed)
                {
                    newState = ButtonsStates[InfinityChallengeStatus.Completed];
                }
                else
                {
                    var board = locationInfo?.Boards.FirstOrDefault(b => b.BoardType == boardButton.Key);
                    newState = board?.Progress == null
                        ? ButtonsStates[InfinityChallengeStatus.Locked]
                        : ButtonsStates[board.Progress.Status];
                }

                boardButton.Value.PostStateMachineEvent(newState);
            }
        }
    }
}
