/*
 * Connects winning-history data items to ContestHistoryUiControl rows: new rows come from the
 * control factory and receive the game before use, and binding a data item forwards it to the
 * row's SetData.
 */
using ZALVETIA.Common.UserInterface.Contests.Data;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.MVC;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UserInterface.Contests.History
{
	internal class ContestHistoryBinding : SimpleDataViewBinding<ContestHistoryUiControl, ContestWinningHistoryItemData>
	{
		private readonly IUiControlFactory _controlFactory;
		private readonly SlotsGame _game;

		public ContestHistoryBinding(IUiControlFactory controlFactory, SlotsGame game)
		{
			_controlFactory = controlFactory;
			_game = game;
		}

		/// <summary>
		/// The index is not used; a row's content depends only on the data item.
		/// </summary>
		protected override void SetDataOverride(ContestHistoryUiControl uiControl, ContestWinningHistoryItemData data, Index index)
		{
			uiControl.SetData(data);
		}

		protected override ContestHistoryUiControl CreateSceneItem()
		{
			var control = _controlFactory.CreateAndInitialize<ContestHistoryUiControl>();
			control.Init(_game);
			return control;
		}
	}
}
