using Slots.Common.Machines.Resources;
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Evtero;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.ReelsGames;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.Factory
{
    /// <summary>
    /// The machines' plug-in factory: a machine's game is built by the builder that the builders'
    /// module registers for its id (each builder as its own type, so it is found by its name; made by its folder's
    /// builder factory where it has one, which also gives the orientation its game starts in), in a lifetime scope of
    /// its own, over a reels game on the machine's reels engine config. The game is
    /// the machine's own slot game where its folder holds one (49's, 111's, 128's, 182's), else the common one; the reels
    /// game a progressive one where its folder holds a progressive component (54's).
    /// </summary>
    public class SlotGameFactory : ISlotGameFactory
    {
        private readonly ILifetimeScope _scope;
        private readonly Func<GraphicsSlotGameParams> _hostParameters;

        /// <param name="scope">The container the builders' module and the components' modules are registered in.</param>
        /// <param name="hostParameters">What the host hands each game: the game, its services and session.</param>
        public SlotGameFactory(ILifetimeScope scope, Func<GraphicsSlotGameParams> hostParameters)
        {
            _scope = scope;
            _hostParameters = hostParameters;
        }

        public IAbstractSlotGame CreateSlotGame(GameSubType gameInfo, IRequestFacade requestFacade)
        {
            var parameters = _hostParameters();
            // The machine's own event aggregator over the host's: the listeners that its parts leave on it go with the machine.
            if (parameters.EventAggregator != null)
                parameters.EventAggregator = new MachineEventAggregator(parameters.EventAggregator);
            var gameConfig = ReelsEngineConfigManager.GetConfig(parameters.SlotsGame, gameInfo.gameSubTypeId);
            // The machine's own services: its id, its game config, the data its parts share, the game's frames (which
            // drive the machines' game state machines) and its controls' factory (of its popups and overlays, and the control
            // factory of the parts that its modules make, such as its footer: its own package's scenes, not the lobby's).
            var machineScope = _scope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(parameters.SlotsGame.FramePulse).As<IFramePulse>().ExternallyOwned();
                if (parameters.UiControlFactory != null)
                    builder.RegisterInstance(parameters.UiControlFactory).As<ISlotUiControlFactory>().As<Slots.Common.Screen.IUiControlFactory>().ExternallyOwned();
                // (its environment, as its reels game holds it once the game has made it: its popups' controllers take it)
                builder.Register(_ => (EnvironmentComponents.MachineEnvironment)parameters.ReelsGame.GameEnvironment).ExternallyOwned();
                builder.RegisterInstance(new CurrentSlotIdStorage(gameInfo.gameSubTypeId)).As<ICurrentSlotIdStorage>();
                builder.RegisterInstance(gameConfig).As<IGameConfig>().ExternallyOwned();
                builder.RegisterType<SlotSharedDataStorage>().As<ISlotSharedDataStorage>().InstancePerLifetimeScope();
                if (parameters.EventAggregator != null)
                    builder.RegisterInstance(parameters.EventAggregator).As<IEventAggregator>().ExternallyOwned();
            });
            var builderType = BuilderType(gameInfo.gameSubTypeId);
            var builderFactory = BuilderFactory(builderType.Assembly, gameInfo.gameSubTypeId);
            parameters.ComponentsBuilder = builderFactory?.Create(machineScope) ?? (ICommonComponentsBuilder)machineScope.Resolve(builderType,
                new TypedParameter(typeof(SlotBootstrapper), new SlotBootstrapper(machineScope)));
            parameters.GameInfo = new GameInfo { gameSubTypeId = gameInfo.gameSubTypeId };
            parameters.RequestFacade = requestFacade;
            parameters.ReelsGame = ReelsGame(builderType.Assembly, gameInfo.gameSubTypeId, gameConfig);
            var game = (IAbstractSlotGame)Activator.CreateInstance(SlotGameType(builderType.Assembly, gameInfo.gameSubTypeId), parameters);
            // The orientation the machine's builder factory starts its game in (its params, which the game asks, give none).
            if (builderFactory != null)
                parameters.SlotsGame.ScreenManager.Orientation = builderFactory.InitialOrientation;
            return game;
        }

        /// <summary>
        /// The builder factory of the machine's folder (a MAAS machine's SlotNNNMaasBuilderFactory), which makes its builder
        /// over its scope, else none.
        /// </summary>
        private static IComponentsBuilderFactory BuilderFactory(System.Reflection.Assembly machines, int gameSubTypeId)
        {
            var type = machines.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(IComponentsBuilderFactory).IsAssignableFrom(t)
                && t.Namespace == $"ZALVETIA.Machines.Slot.Slot.Slot{gameSubTypeId}");
            return type == null ? null : (IComponentsBuilderFactory)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The slot game of the machine's folder (a GraphicsSlotGame in its namespace, ZALVETIA.Machines.Slot.Slot.SlotNNN),
        /// else the common one, on the reels game.
        /// </summary>
        public static Type SlotGameType(System.Reflection.Assembly machines, int gameSubTypeId)
        {
            bool IsSlotGame(Type type) => type != null && (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(GraphicsSlotGame<>)
                || IsSlotGame(type.BaseType));
            var own = machines.GetTypes().FirstOrDefault(type => type.IsGenericTypeDefinition && !type.IsAbstract
                && type.GetGenericArguments().Length == 1 && type.Namespace == $"ZALVETIA.Machines.Slot.Slot.Slot{gameSubTypeId}" && IsSlotGame(type.BaseType));
            return (own ?? typeof(GraphicsSlotGame<>)).MakeGenericType(typeof(BaseReelsGame));
        }

        /// <summary>
        /// The machine's reels game: a progressive one where its folder holds a progressive component (which runs on
        /// it), over the progressive mini-game (2, the id the progressive component resumes a pending bonus by); a free-fall
        /// one where it holds a free-fall action plan builder or free-fall state machine component (93's, 99's: the reels
        /// game plays its spins, wins and falls with it on the free-fall state machine); else the common one.
        /// </summary>
        public static BaseReelsGame ReelsGame(System.Reflection.Assembly machines, int gameSubTypeId, IGameConfig gameConfig)
        {
            var folder = $"ZALVETIA.Machines.Slot.Slot.Slot{gameSubTypeId}";
            bool Holds(Type kind) => machines.GetTypes().Any(type => kind.IsAssignableFrom(type)
                && (type.Namespace == folder || type.Namespace?.StartsWith(folder + ".") == true));
            return Holds(typeof(ProgressiveComponent)) ? new ProgressiveReelsGame(gameConfig, 2)
                : Holds(typeof(SlotCommon.Slot57.FreeFallActionPlanBuilder)) || Holds(typeof(global::ZALVETIA.Machines.Slot.Slot.Slot57.FreeFallGameStateMachineComponent))
                    ? new SlotCommon.Slot57.FreeFallReelsGame(gameConfig)
                : new BaseReelsGame(gameConfig);
        }

        /// <summary>The builder type registered for the machine (SlotNNNBuilder); a machine with none throws.</summary>
        public Type BuilderType(int gameSubTypeId)
        {
            var name = $"Slot{gameSubTypeId}Builder";
            return _scope.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>()
                .Select(s => s.ServiceType).FirstOrDefault(t => t.Name == name)
                ?? throw new InvalidOperationException($"No builder is registered for machine {gameSubTypeId}.");
        }
    }
}
