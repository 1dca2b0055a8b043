/*
 * Builds the start animation for Slot414 re-spins across several reel engines. First it sets the
 * re-spin counter from the latest response. Then it starts every engine in parallel, staggered by
 * the configured delay, and each engine clears its lines, checks the jackpot-panel anticipation
 * and spins up its reels. An engine starts its reels only when the board cell it maps to has no
 * sticky icon. The sticky lookups go through IStickyIconController, so its state must already
 * reflect this re-spin when the action runs.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System.Linq;

using Reels = System.Collections.Generic.IEnumerable<int>;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders
{
    public partial class Slot414ReSpinSlotStartActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;
        private readonly Slot367ReSpinCounterController _reSpinCounterController;
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot414MainConfig _mainConfig;

        public Slot414ReSpinSlotStartActionProvider(IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject,
            IMultiGameConfig gameConfig,
            Slot367ReSpinCounterController reSpinCounterController,
            IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            ISocialJackpotItemAnticipationController socialJackpotController,
            IStickyIconController stickyIconController,
            Slot414MainConfig mainConfig)
        {
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _gameConfig = gameConfig;
            _reSpinCounterController = reSpinCounterController;
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _socialJackpotController = socialJackpotController;
            _stickyIconController = stickyIconController;
            _mainConfig = mainConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            // The counter update runs as the first step of the series, so it is set before any
            // engine begins to spin.
            return new SeriesAction(
                new FuncIntervalAction(() => _reSpinCounterController.SetCounter(GetCounter()), true),
                MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSingleEngineAction,
                    _mainConfig.GeneralConfig.DelayPerReelStop)
            );
        }
        /// <summary>
        /// Each engine's action is built from that engine's reel engine, line renderer and
        /// regular-spin config, all picked by the same engineIndex. The engines, renderers and
        /// configs must therefore be indexed in step with each other.
        /// </summary>
        private AbstractIntervalAction GetSingleEngineAction(int engineIndex) => new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel,
            _linesObject.MultiLinesRenderObjects[engineIndex], _gameConfig.GameConfigs[engineIndex].RegularSpinConfig)
            .AddClearLines()
            .AddCustom(GetJackpotPanelAnticipationAction())
            .AddExactReelsStart(GetStartingReels(engineIndex),
                (b, i) => b
                    .AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration,
                        _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed, 1)
                    .AddWaitReelAccelerated())
            .Build();

        /// <summary>
        /// The spin response's count is used when one exists. Before the first re-spin response it
        /// falls back to the start-game response, which is not null-checked. For example,
        /// ReSpinCount 3 with CounterOffset 1 shows 2.
        /// </summary>
        private int GetCounter() => (_responseProvider.Current?.ReSpinCount ?? _startGameResponseProvider.Current.ReSpinCount) - _mainConfig.GeneralConfig.CounterOffset;

        /// <summary>
        /// The sticky check uses the engine's mapped cell and not i. The list therefore holds every
        /// reel index of the engine when that cell is free, and is empty when it is stickied.
        /// </summary>
        private int[] GetStartingReels(int engineIndex)
        {
            var result = new System.Collections.Generic.List<int>();
            for (int i = 0; i < _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount; i++)
            {
                if (!IsStickied(_mainConfig.SwitcherConfig.EngineToSlotPositionMapping[engineIndex]))
                {
                    result.Add(i);
                }
            }

            return result.ToArray();
        }
        
        /// <summary>
        /// A point is stickied when the sticky icon controller reports an icon at that board
        /// position.
        /// </summary>
        private bool IsStickied(Point point) => _stickyIconController.IsExists(point);

        /// <summary>
        /// The social jackpot's panel starts its anticipation as a re-spin starts with one cell of the re-spins' board
        /// (the cells the switcher config maps the re-spin engines to) left without a sticky icon; the end of the
        /// re-spins turns it off. The threshold is invented, one short of the board as 424's panel counts.
        /// </summary>
        private AbstractIntervalAction GetJackpotPanelAnticipationAction()
        {
            return new FuncIntervalAction(() =>
            {
                // Distinct counts a cell only once even if several engines map to it. The check
                // runs when the action executes, so it sees the sticky icons as they are at that
                // moment.
                var freeCells = _mainConfig.SwitcherConfig.EngineToSlotPositionMapping.Values.Distinct().Count(cell => !IsStickied(cell));
                if (freeCells == 1)
                {
                    _socialJackpotController.Enable();
                }
            }, true);
        }
    }
}
