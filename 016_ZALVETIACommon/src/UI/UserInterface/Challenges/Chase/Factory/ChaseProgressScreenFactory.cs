/*
 * Builds the progress popup and the mission-complete popup for whichever chase the availability
 * provider reports as current. Each method reads the current chase once and picks the popup class
 * for it. It then creates and initializes that popup through the control factory, inside the base
 * class's GetUiControlWithOverlayAsync. Both Pink Panther variants share one popup class and
 * differ only in the base name string passed to the factory. A chase type without a case yields
 * null, so callers must handle a missing popup.
 */
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase;
using ZALVETIA.Common.UserInterface.Factory;
using ZALVETIA.Common.UserInterface.Overlay;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    public class ChaseProgressScreenFactory : ScreenFactoryBase, IChaseProgressScreenFactory
    {
        /// <summary>
        /// These base names let the same Pink Panther popup class be created per variant, one for
        /// the regular chase and one for Valentine.
        /// </summary>
        private const string PinkPantherBase = "PinkPantherChase";
        private const string ValentinePinkPantherBase = "ValentinePinkPantherChase";

        /// <summary>
        /// The provider is consulted on every create call, so the popup follows the chase current
        /// at that moment rather than at construction.
        /// </summary>
        private readonly IChaseAvailabilityProvider _chaseAvailabilityProvider;

        public ChaseProgressScreenFactory(
            IUiControlFactory controlFactory, ILoadingOverlayController loadingOverlayManager,
            IResourceManager resourceManager, SlotsGame game, IDispatcher dispatcher,
            IEventAggregator eventAggregator, IChaseAvailabilityProvider chaseAvailabilityProvider)
            : base(loadingOverlayManager, resourceManager, game, dispatcher, eventAggregator,
                controlFactory)
        {
            _chaseAvailabilityProvider = chaseAvailabilityProvider;
        }

        /// <summary>
        /// The creation is wrapped in a lambda so the base helper decides when to run it under the
        /// overlay. For example, if GetCurrentChase returns ValentinePinkPanther, this creates a
        /// PinkPantherChaseProgressPopup with the Valentine base name.
        /// </summary>
        public async Task<IChaseProgressPopup> CreateProgressPopupAsync()
        {
            var chaseType = _chaseAvailabilityProvider.GetCurrentChase();
            switch (chaseType)
            {
                case ChaseType.Autumn:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <AutumnChaseProgressPopup>());
                case ChaseType.PinkPanther:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <PinkPantherChaseProgressPopup>(PinkPantherBase));
                case ChaseType.ValentinePinkPanther:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <PinkPantherChaseProgressPopup>(ValentinePinkPantherBase));
                case ChaseType.StPatrick:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <StPatrickChaseProgressPopup>());
                case ChaseType.AztecDig:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <AztecDigChaseProgressPopup>());
            }

            // This is reached for any chase type not listed above.
            return null;            
        }

        /// <summary>
        /// This mirrors the switch in CreateProgressPopupAsync. A new chase type needs a case in
        /// both methods, or one of them returns null for it.
        /// </summary>
        public async Task<IChaseMissionCompletePopup> CreateMissionCompletePopupAsync()
        {
            var chaseType = _chaseAvailabilityProvider.GetCurrentChase();
            switch (chaseType)
            {
                case ChaseType.Autumn:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <AutumnChaseMissionCompletePopup>());
                case ChaseType.PinkPanther:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <PinkPantherChaseMissionCompletePopup>(PinkPantherBase));
                case ChaseType.ValentinePinkPanther:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <PinkPantherChaseMissionCompletePopup>(ValentinePinkPantherBase));
                case ChaseType.StPatrick:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <StPatrickChaseMissionCompletePopup>());
                case ChaseType.AztecDig:
                    return await GetUiControlWithOverlayAsync(
                        () => ControlFactory.CreateAndInitializeAsync
                            <AztecDigChaseMissionCompletePopup>());
            }

            // This is reached for any chase type without a mission-complete popup case.
            return null;
        }
    }
}
