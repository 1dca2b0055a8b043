/*
 * Declares a map location control with a container node, map-shown and board-click events, setup
 * from one location record, and a board-button lookup by type.
 */
using System;
using ZALVETIA.Common.Model.Challenges.Infinity;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location
{
	public interface ILocationUiControl
	{
		ContainerNode Node { get; }
		event Action MapShowed;
		event Action OnBoardClicked;
		void InitializeData(InfinityChallengeLocation locationInfo);
		ButtonNode GetBoardButton(InfinityChallengeBoardType boardType);
	}
}
