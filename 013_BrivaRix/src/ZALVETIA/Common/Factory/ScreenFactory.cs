using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Factory;
using ZALVETIA.Common.UserInterface.Overlay;

namespace ZALVETIA.Common.Factory
{
    /// <summary>
    /// The program's factory of screens, over the lobby's content and control factory.
    /// </summary>
    public class ScreenFactory : ScreenFactoryBase
    {
        public ScreenFactory(ILoadingOverlayController loadingOverlayController, IResourceManager resourceManager,
            SlotsGame game, IDispatcher dispatcher, IEventAggregator eventAggregator, IUiControlFactory controlFactory)
            : base(loadingOverlayController, resourceManager, game, dispatcher, eventAggregator, controlFactory)
        {
        }
    }
}
