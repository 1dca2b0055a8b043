/*
 * Declares footer components that add no behaviour of their own to FooterWithGameStateMachine: a
 * generic one open over any SpinStopFooter and a closed one fixed to
 * FooterWithTotalWinWithoutLines. Each has an empty constructor and one that passes seven services
 * unchanged to its base, so all logic stays in the base class.
 */
using ZALVETIA.Machines.Slot.Footer;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The constraint lets only SpinStopFooter or types derived from it be the footer.
    /// </summary>
    class FooterWithTotalWinComponent<TFooter> : FooterWithGameStateMachine<TFooter>
        where TFooter : SpinStopFooter
    {
        /// <summary>Made by a builder: the footer's services come from the slot it loads in.</summary>
        public FooterWithTotalWinComponent()
        {
        }

        public FooterWithTotalWinComponent(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams) : base(eventAggregator, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams)
        {
        }
    }

    class FooterWithTotalWinComponent : FooterWithTotalWinComponent<FooterWithTotalWinWithoutLines>
    {
        /// <summary>
        /// C# does not inherit constructors, so both are repeated here to reach the generic base.
        /// </summary>
        public FooterWithTotalWinComponent()
        {
        }

        public FooterWithTotalWinComponent(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams) : base(eventAggregator, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams)
        {
        }
    }
}
