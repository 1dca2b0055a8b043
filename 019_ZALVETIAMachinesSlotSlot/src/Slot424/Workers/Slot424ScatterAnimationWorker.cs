/*
 * Plays the scatter animation for a spin by building a Slot377ScatterNoWinLineAction from the
 * current spin response and running it on the frame pulse. Only the first reel engine and the
 * first multi-line render object are passed in. With them go the response's view reels and win
 * lines, the line model, a spin config chosen by autospin state, the win and start-spin sounds,
 * and the indices of the slot params' scatter icons.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Evtero;
using Evtero.Ext;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424ScatterAnimationWorker : IWorker
    {
        private readonly IMultiReelEngine _reelEngines;
        private readonly ISlotStateProvider _slotState;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IFramePulse _framePulse;

        public Slot424ScatterAnimationWorker(
            IMultiReelEngine reelEngines,
            ISlotStateProvider slotState,
            IMultiEngineReelsLinesObject reelsLinesObject,
            ILineModelProvider lineModelProvider,
            IGraphicsSlotParams slotParams,
            IReelSoundModel soundModel,
            IGameConfig gameConfig,
            IResponseProvider<SpinResponse> spinResponseProvider,
            IFramePulse framePulse)
        {
            _reelEngines = reelEngines;
            _slotState = slotState;
            _reelsLinesObject = reelsLinesObject;
            _lineModelProvider = lineModelProvider;
            _slotParams = slotParams;
            _soundModel = soundModel;
            _gameConfig = gameConfig;
            _spinResponseProvider = spinResponseProvider;
            _framePulse = framePulse;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Index 0 is used for both the reel engine and the render object, so no other engine
            // is handed to this action.
            var spinAction = new Slot377ScatterNoWinLineAction(_reelEngines.ReelEngines[0],
                _spinResponseProvider.Current.ViewReels,
                _spinResponseProvider.Current.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                "repeated", 
                _soundModel.GetWinSound(),
                _soundModel.GetStartSpinSound(),
                _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList());

            // The action is started without the token, so cancellation applies only through
            // WithCancellation on the returned task.
            return _framePulse.StartActionSafeAsync(spinAction).WithCancellation(token);
        }

        /// <summary>
        /// The choice depends only on IsAutospins: false gives RegularSpinConfig and true gives
        /// FreeSpinConfig.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            if (!_slotState.IsAutospins)
            {
                return _gameConfig.RegularSpinConfig;
            }

            return _gameConfig.FreeSpinConfig;
        }
    }
}
