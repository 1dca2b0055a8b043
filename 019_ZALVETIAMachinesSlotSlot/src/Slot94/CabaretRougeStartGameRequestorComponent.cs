/*
 * Repeats the start-game request when free spins end, either through the end-of-free-spins hook or
 * through an OldFreeSpins message flagged as a free spin. It then broadcasts the returned view
 * reels as a Restored message, and sends nothing if the request returns null.
 */
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.SlotCommon;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	internal class CabaretRougeStartGameRequestorComponent : StartGameRequestorComponent, IListener<OldFreeSpins>
	{
		protected override async void OnEndFreeSpins(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
		{
			await RestartSlot();
		}
		
		private async Task RestartSlot()
		{
			var response = await DoStartGameRequestAsync();
			if (response == null) return;
			MachineEnvironment.EventAggregator.SendMessageAsync(new CabaretRougeRespins.Restored(response.SpinResponse.ViewReels));
		}
		
		public override void Subscribe()
		{
			base.Subscribe();
			MachineEnvironment.EventAggregator.AddListener(this);
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}
		
		public async void Handle(OldFreeSpins message)
		{
			if (message.FreeSpin)
			{
				// The awaiter reference is taken before the request and released after it, so
				// anything waiting on the message is held until the restart finishes.
				message.Awaiter.AddRef();
				await RestartSlot();
				message.Awaiter.Release();
			}
		}
	}
}
