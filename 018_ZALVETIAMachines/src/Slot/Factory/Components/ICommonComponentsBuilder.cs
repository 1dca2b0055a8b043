/*
 * Declares what a slot's builder provides to the game. In the base builder, the event aggregator
 * set here reaches the bet manager it builds, so it is set before BuildFeatureManager is called.
 */
using System;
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
    /// <summary>What a slot is built of: its params and config, its components (footer first), its response converters,
    /// its bet manager and its loading scenes.</summary>
    public interface ICommonComponentsBuilder : IDisposable
    {
        /// <summary>
        /// In the game state machine builder, its auto spin listener is handed this footer.
        /// </summary>
        FooterComponent FooterComponent { get; }

        void SetEventAggregator(IEventAggregator eventAggregator);

        void BuildCustomGameConfig(int subGameId);

        IGraphicsSlotParams GetSlotParameters();

        void BuildComponents();

        /// <summary>
        /// Returns what BuildComponents put together, so it is called after it.
        /// </summary>
        ISlotComponent[] GetComponents();

        IProviderRegistrar BuildProviderRegistrar();

        IProviderFactory BuildResponseProviderFactory();

        GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession);

        GameComponent PrepareLoadingScene(IResourceFactory resourceFactory, SceneVersion sceneVersion);

        /// <summary>
        /// In the base builder, this reuses the scene PrepareLoadingScene loaded, or loads it first
        /// when none was prepared.
        /// </summary>
        AbstractPreloaderControl BuildPreloader(Game game, IResourceFactory resourceFactory, SceneVersion sceneVersion);
    }
}
