using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Preloader;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// What every slot's builder shares: the event aggregator it is given, the plain slot's parameters, the common
    /// response converters, the bet manager made from the start response, and the loading scene and its preloader.
    /// Subclasses build the components.
    /// </summary>
    public abstract class CommonComponentsBuilderBase : ICommonComponentsBuilder
    {
        /// <summary>The scene shown while the slot loads, in the machine's package.</summary>
        public const string LoadingSceneName = "loading/scene.object";

        private GameComponent _loadingScene;

        private IGraphicsSlotParams _defaultParameters;

        protected IEventAggregator EventAggregator { get; private set; }

        public FooterComponent FooterComponent { get; protected set; }

        public virtual void SetEventAggregator(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        /// <summary>Reads the machine's own settings; a plain slot has none.</summary>
        public virtual void BuildCustomGameConfig(int subGameId)
        {
        }

        /// <summary>The slot's parameters: a plain slot's, the same ones each time (the game corrects their scene version).</summary>
        public virtual IGraphicsSlotParams GetSlotParameters()
        {
            return _defaultParameters ??= new DefaultGraphicsSlotParams();
        }

        public abstract void BuildComponents();

        public abstract ISlotComponent[] GetComponents();

        public virtual IProviderRegistrar BuildProviderRegistrar()
        {
            return new CommonProviderRegistrar();
        }

        public virtual IProviderFactory BuildResponseProviderFactory()
        {
            return new NetAPIProviderFactory();
        }

        /// <summary>The bets and lines the start response offers, the first bet chosen.</summary>
        public virtual GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return PostConstructionFactory.Create<GameFeatureManager, StartGameResponse>(
                () => new GameFeatureManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        public virtual GameComponent PrepareLoadingScene(IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            return _loadingScene = ZALVETIA.Machines.Shared.Utils.Load(resourceFactory, LoadingSceneName, sceneVersion);
        }

        public virtual AbstractPreloaderControl BuildPreloader(Game game, IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            return new PreloaderControl(game, _loadingScene ?? PrepareLoadingScene(resourceFactory, sceneVersion));
        }

        public abstract void Dispose();
    }
}
