/*
 * Exposes the Screen that Slot455BonusMainController shows and the ExternalBonusGameResult that it
 * awaits. The class registers as a listener for Slot455BonusGameScreenClosedEvent, but its
 * lifecycle hooks and its event handler have empty bodies.
 */
using ZALVETIA.Common.UI.UserInterface.ExternalBonusGame;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Events;
using Slots.Common;
using Slots.Common.Controllers;
using Slots.Common.ExternalBonus;
using Slots.Common.StagesBase;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Controllers
{
	public class Slot455GameController : ControllerWithResultBase<ExternalBonusGameResult>, IListener<Slot455BonusGameScreenClosedEvent>
	{
		public IContentViewWithResult<ExternalBonusGameScreenResult> Screen { get; }

		protected override Task OnInitializeAsync()
		{
			return Task.CompletedTask;
		}

		protected override void OnStop()
		{
		}

		protected override void OnDispose()
		{
		}

		public void Handle(Slot455BonusGameScreenClosedEvent message)
		{
		}
	}
}
