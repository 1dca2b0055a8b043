/*
 * Board complete popup with no result value that raises OkButtonClicked. It is set up with a board
 * index and a last-board flag, accepts benefit nodes and reports IsRewardLineEmpty.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete
{
    public interface IBoardGameCompletePopup: IPopupV3<Unit>
    {
        event Action OkButtonClicked;
        void InitializePopupState(int boardIndex, bool isLastBoard);

        void AttachBenefit(AbstractNode benefit);

        bool IsRewardLineEmpty { get; }
    }
}
