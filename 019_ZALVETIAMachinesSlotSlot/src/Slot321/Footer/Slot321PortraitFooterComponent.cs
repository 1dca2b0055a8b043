/*
 * Supplies the portrait footer for this slot on top of the game-state-machine footer base. The
 * constructor passes every dependency straight to the base class. The only change is how the
 * footer scene is made: it resolves a scene name through GetPathAttributes and has the control
 * factory create and initialize a FooterPortraitUiControl from it.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using Slots.Common.SlotUi.Footer.Portrait;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer
{
	internal class Slot321PortraitFooterComponent<TFooter> : FooterWithGameStateMachine<TFooter>
		where TFooter : PortraitFooter
	{
		public Slot321PortraitFooterComponent(
			IEventAggregator eventAggregator,
			IUiControlFactory controlFactory,
			IFaceliftFeatureChecker faceliftFeatureChecker,
			IGameSession gameSession,
			IFeaturesChecker featuresChecker,
			ISkinableUnitKeeper skinableUnitKeeper,
			IGraphicsSlotParams slotParams)
			: base(
				eventAggregator,
				controlFactory, 
				faceliftFeatureChecker, 
				gameSession, 
				featuresChecker,
				skinableUnitKeeper,
				slotParams)
		{
		}

		protected override ISlotFooter CreateFooterScene()
		{
			// The false argument is passed to the base helper that resolves the footer scene path.
			var sceneName = GetPathAttributes(false);
			return _controlFactory.CreateAndInitialize<FooterPortraitUiControl>(sceneName);
		}
	}
}
