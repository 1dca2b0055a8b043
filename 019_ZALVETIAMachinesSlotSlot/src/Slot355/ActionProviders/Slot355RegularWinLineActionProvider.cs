using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.ActionProviders
{
    /// <summary>
    /// The 355 family's regular win lines' provider (417 builds on it): what its machines' line actions are made of
    /// (the cells' engines, the engines, the spin, its sounds, lines and their renderer, the slot's parameters and
    /// grid), the spin's config (the free spins' while auto spins play, as the MAAS machines' providers take it), and
    /// the action a machine makes of them.
    /// </summary>
    public abstract class Slot355RegularWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        protected readonly Slot355ReelEngineHelper _mainEngine;
        protected readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        protected readonly IReelSoundModel _soundModel;
        protected readonly IMultiReelEngine _reelEngines;
        protected readonly ILineModelProvider _lineModelProvider;
        protected readonly IReelsLinesObject _reelsLinesObject;
        protected readonly IGameConfig _gameConfig;
        protected readonly ISlotStateProvider _slotState;
        protected readonly IGraphicsSlotParams _slotParams;
        protected readonly ISlot355ParamsConfig _paramsConfig;

        protected Slot355RegularWinLineActionProvider(Slot355ReelEngineHelper reelEngineHelper, IResponseProvider<SpinResponse> spinResponseProvider,
            IReelSoundModel soundModel, IMultiReelEngine reelEngines, ILineModelProvider lineModelProvider, IReelsLinesObject reelsLinesObject,
            IGameConfig gameConfig, ISlotStateProvider slotState, IGraphicsSlotParams slotParams, ISlot355ParamsConfig paramsConfig)
        {
            _mainEngine = reelEngineHelper;
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _reelEngines = reelEngines;
            _lineModelProvider = lineModelProvider;
            _reelsLinesObject = reelsLinesObject;
            _gameConfig = gameConfig;
            _slotState = slotState;
            _slotParams = slotParams;
            _paramsConfig = paramsConfig;
        }

        public virtual WinLineActionType ActionType => WinLineActionType.Regular;

        public abstract AbstractIntervalAction GetAction();

        /// <summary>The regular spin's line action of the spin.</summary>
        protected abstract AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory);

        protected ISpinConfig GetRegularSpinConfig() => _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
    }
}
