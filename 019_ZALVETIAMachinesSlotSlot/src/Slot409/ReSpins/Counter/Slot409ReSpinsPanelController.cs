/*
 * Forwards re-spin panel commands to Slot409ReSpinsPanel, keyed by chest type. SetValue and
 * ResetValue without arguments take their chest list from the current spin model's chest rewards.
 * When there is no spin model or no spin chest rewards, they use the current start-game model's
 * rewards instead. The other methods pass their arguments straight through.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter
{
	public class Slot409ReSpinsPanelController
	{
		private readonly Slot409ReSpinsPanel _reSpinsPanel;
		private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
		private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;

		/// <summary>
		/// The start-game fallback is dereferenced without a null check, so it must be present when
		/// the spin side yields null.
		/// </summary>
		private Slot409ChestRewardsModel ChestRewardsModel => _spinModel.Current?.ChestRewards
		                                                  ?? _startModel.Current.ChestRewards;
		
		public Slot409ReSpinsPanelController(
			Slot409ReSpinsPanel reSpinsPanel,
			IResponseProvider<Slot409MaasStartGameModel> startModel,
			IResponseProvider<Slot409MaasSpinModel> spinModel
		)
		{
			_reSpinsPanel = reSpinsPanel;
			_startModel = startModel;
			_spinModel = spinModel;
		}
		
		public void SetValue()
		{
			foreach (var chestReward in ChestRewardsModel.ChestsReward)
			{
				_reSpinsPanel.SetValue(chestReward.ChestType, chestReward.Reward);
			}
		}
		
		/// <summary>
		/// Only chest types listed in the rewards are zeroed; a type not listed keeps its shown
		/// value.
		/// </summary>
		public void ResetValue()
		{
			foreach (var chestReward in ChestRewardsModel.ChestsReward)
			{
				_reSpinsPanel.SetValue(chestReward.ChestType, 0);
			}
		}
		
		public void SetValue(Slot409ChestType chestType, double value)
		{
			_reSpinsPanel.SetValue(chestType, value);
		}

		public void AddValue(Slot409ChestType chestType, double value)
		{
			_reSpinsPanel.AddValue(chestType, value);
		}

		public void Show()
		{
			_reSpinsPanel.Show();
		}

		/// <summary>
		/// Hiding is done by returning the panel to its Default state, not by a dedicated hide
		/// call.
		/// </summary>
		public void Hide()
		{
			_reSpinsPanel.Default();
		}

		public void Anim(Slot409ChestType chestType)
		{
			_reSpinsPanel.Anim(chestType);
		}

		public void Highlight(Slot409ChestType chestType)
		{
			_reSpinsPanel.Highlight(chestType);
		}

		public Task AnimAsync(Slot409ChestType chestType, CancellationToken token)
		{
			return _reSpinsPanel.AnimAsync(chestType, token);
		}
	}
}
