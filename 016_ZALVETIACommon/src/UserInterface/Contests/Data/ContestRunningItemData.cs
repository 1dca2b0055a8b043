/*
 * Pairs an involved contest with a machine button that is built on the first GetMachineButton call
 * and reused after that.
 */
using System;
using ZALVETIA.Common.Model.Contests;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;

namespace ZALVETIA.Common.UserInterface.Contests.Data
{
	public class ContestRunningItemData
	{
		private readonly Lazy<ILobbyIconUiControl> _lazyButton;
		public EnvolvedContest Info { get; }

		public ILobbyIconUiControl GetMachineButton()
		{
			return _lazyButton.Value;
		}

		public ContestRunningItemData(EnvolvedContest info, Lazy<ILobbyIconUiControl> button)
		{
			_lazyButton = button;
			Info = info;
		}
	}
}
