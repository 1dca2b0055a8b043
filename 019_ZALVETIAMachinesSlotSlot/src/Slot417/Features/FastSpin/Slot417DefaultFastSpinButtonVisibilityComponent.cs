/*
 * Fast-spin button visibility for this slot. It suppresses showing the button during free spins
 * and otherwise defers to the default component. Free spins are detected in two ways: the machine
 * environment's slot state flag, or a current spin response that still reports free spins left.
 * The extra spin response is used only for that second check.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using Slots.Common.API.Model.Machine;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.FastSpin
{
	internal class Slot417DefaultFastSpinButtonVisibilityComponent : DefaultFastSpinButtonVisibilityComponent
	{
		private readonly ICondition _isFreeSpinsMode;
		
		public Slot417DefaultFastSpinButtonVisibilityComponent(string holderName, IStageHolder stageHolder, Slots.Common.IEventAggregator eventAggregator,
			FastSpinHighlightController highlightController, IGameStateMachine stateMachine,
			FastSpinDataProvider fastSpinDataProvider, FastSpinButtonController controller,
			IConditionProvider conditionProvider, ISlotSceneProvider sceneProvider, IResponseProvider<SpinResponse> spinResponse)
			: base(
				holderName,
				stageHolder,
				eventAggregator,
				highlightController,
				stateMachine,
				fastSpinDataProvider,
				controller,
				conditionProvider,
				sceneProvider)
		{
			// The lambda reads spinResponse.Current on every check, so the condition follows the
			// latest spin response rather than the one current at construction.
			_isFreeSpinsMode = new FuncCondition(() =>
				spinResponse.Current.CurrentFreeSpins > 0);
		}

		protected override void ShowButton()
		{
			// Returning early leaves the button in whatever state it already has. This override
			// never hides it.
			if (IsInFreeSpins())
			{
				return;
			}

			base.ShowButton();
		}
		
		private bool IsInFreeSpins()
		{
			// The slot state flag is checked first. The spin-response condition is evaluated only
			// when that flag is false.
			return this.MachineEnvironment.SlotState.IsFreespins || _isFreeSpinsMode.IsSatisfied();
		}
	}
}
