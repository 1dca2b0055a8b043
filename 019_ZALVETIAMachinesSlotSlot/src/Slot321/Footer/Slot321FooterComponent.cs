/*
 * Builds the Slot321 footer in two steps. CreateFooterScene picks a footer scene from the
 * lobby-version flag and the orientation fixed at construction. CreateFooter wraps a TFooter view
 * around a given footer scene. TFooter is created by reflection, so it must have a public
 * constructor taking a bool, IEventAggregator, IFaceliftFeatureChecker and IPortraitFooterStrategy
 * in that order, as Slot321PortraitFooter does.
 */
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer
{
    internal class Slot321FooterComponent<TFooter> : FooterWithGameStateMachine<TFooter>
        where TFooter : PortraitFooter
    {
        private readonly IPortraitFooterStrategy _portraitFooterStrategy;
        /// <summary>
        /// Fixed for the component's lifetime and passed to GetFooter, so the scene orientation
        /// cannot change after construction.
        /// </summary>
        private readonly bool _isPortrait;

        public Slot321FooterComponent(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams,
            bool isPortret,
            IPortraitFooterStrategy portraitFooterStrategy)
            : base(
                eventAggregator,
                controlFactory,
                faceliftFeatureChecker,
                gameSession,
                featuresChecker,
                skinableUnitKeeper,
                slotParams)
        {
            _isPortrait = isPortret;
            _portraitFooterStrategy = portraitFooterStrategy;
        }

        protected override ISlotFooter CreateFooterScene()
        {
            // The lobby flag is read at the time the scene is created, not when the component is
            // built.
            var footerPath = GetPathAttributes(_faceliftFeatureChecker.IsLobbyV2Enabled());
            return GetFooter(footerPath, _isPortrait);
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // This writes to shared static slot params on every call, whether or not the footer is
            // portrait.
            MachineEnvironment.SlotParams.FooterType = FooterType.Mobile;

            // The argument array is matched to a constructor only at run time, so a reordered or
            // changed TFooter constructor fails with a MissingMethodException here instead of at
            // compile time.
            return PostConstructionFactory.Create<TFooter, ISlotFooter>(() =>
                (TFooter) Activator.CreateInstance(typeof(TFooter), new object[]
                {
                    IsAutoSpinsEnabled(), 
                    _eventAggregator,
                    _faceliftFeatureChecker,
                    _portraitFooterStrategy
                }), footerScene);
        }
    }
}
