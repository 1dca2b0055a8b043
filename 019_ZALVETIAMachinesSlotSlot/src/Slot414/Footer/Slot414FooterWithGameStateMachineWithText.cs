/*
 * Footer controller that builds this slot's total-win footer and holds back stop and accelerate
 * requests while respins remain. CreateFooter sets the footer type to total win without lines
 * before it constructs the footer. It hands the condition provider to the footer, so the footer
 * can check respin and free-spins-start state. Stop and Accelerate both read the current spin
 * response. When respins remain, the footer is put into busy stop and the base handling is never
 * reached.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.SlotUi.Footer;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Footer
{
	public class Slot414FooterWithGameStateMachineWithText<TFooter> : DefaultFooterWithGameStateMachineWithText<TFooter> where TFooter : SpinStopFooter
	{
		private readonly IConditionProvider _conditionProvider;

		private readonly IResponseProvider<SpinResponse> _responseProvider;

		public Slot414FooterWithGameStateMachineWithText(
			IEventAggregator eventAggregator,
			IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
			IUiControlFactory controlFactory,
			IFaceliftFeatureChecker faceliftFeatureChecker,
			IGameSession gameSession,
			IFeaturesChecker featuresChecker,
			ISkinableUnitKeeper skinableUnitKeeper,
			IGraphicsSlotParams slotParams,
			IConditionProvider conditionProvider,
			IResponseProvider<SpinResponse> responseProvider,
			string winBoxText = "Good  Luck  !",
			string noWinBoxText = "")
			: base(eventAggregator, footerFreeSpinsTotalWinController, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams, winBoxText, noWinBoxText)
		{
			_conditionProvider = conditionProvider;
			_responseProvider = responseProvider;
		}

		protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
		{
			// This is set before construction, so the slot params already carry this type when the
			// footer is created.
			base.MachineEnvironment.SlotParams.FooterType = FooterType.SLOT_WITH_TOTAL_WIN_WITHOUT_LINES;

			return PostConstructionFactory.Create(() => new Slot414FooterWithTotalWinWithoutLines(IsAutoSpinsEnabled, _eventAggregator, _faceliftFeatureChecker, _footerFreeSpinsTotalWinController, _conditionProvider, _winBoxText, _noWinBoxText), footerScene);
		}

		public override void Handle(Stop message)
		{
			// A ReSpinCount of 0 or less falls through to the normal handling. For example, 2
			// remaining respins keep the footer in busy stop.
			if (_responseProvider.Current.ReSpinCount > 0)
			{
				_footer.ToBusyStop();

				return;
			}

			base.Handle(message);
		}

		public override void Handle(Accelerate message)
		{
			if (_responseProvider.Current.ReSpinCount > 0)
			{
				_footer.ToBusyStop();

				return;
			}

			base.Handle(message);
		}
	}
}
