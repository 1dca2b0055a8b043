using System;
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Overlay;

namespace ZALVETIA.Common.UserInterface.Factory
{
    /// <summary>
    /// Base of the feature screen factories: holds the services their controls are built with, and builds a
    /// control either quietly or under the global loading overlay.
    /// </summary>
    public abstract class ScreenFactoryBase
    {
        protected readonly ILoadingOverlayController LoadingOverlayController;
        protected readonly IResourceManager ResourceManager;
        protected readonly SlotsGame Game;
        protected readonly IDispatcher Dispatcher;
        protected readonly IEventAggregator EventAggregator;
        protected readonly IUiControlFactory ControlFactory;

        protected ScreenFactoryBase(ILoadingOverlayController loadingOverlayController, IResourceManager resourceManager,
            SlotsGame game, IDispatcher dispatcher, IEventAggregator eventAggregator, IUiControlFactory controlFactory)
        {
            LoadingOverlayController = loadingOverlayController;
            ResourceManager = resourceManager;
            Game = game;
            Dispatcher = dispatcher;
            EventAggregator = eventAggregator;
            ControlFactory = controlFactory;
        }

        protected Task<T> GetUiControlAsync<T>(Func<Task<T>> create)
        {
            return create();
        }

        /// <summary>The overlay stays up until the control is built, or its building fails.</summary>
        protected async Task<T> GetUiControlWithOverlayAsync<T>(Func<Task<T>> create)
        {
            using (LoadingOverlayController.ShowGlobalOverlay())
            {
                return await create();
            }
        }
    }
}
