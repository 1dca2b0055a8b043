/*
 * Plays the scatter win presentation for the first reel engine. It passes the current spin
 * response's view reels and win lines, the line model, the first line renderer, a spin config,
 * both sounds and the scatter icon indices into a Slot377 scatter action. It then runs that action
 * on the frame pulse. The returned task follows the caller's cancellation token.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Workers
{
	public class Slot451ScatterAnimationWorker : IWorker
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

		public Slot451ScatterAnimationWorker(IMultiReelEngine reelEngines, ISlotStateProvider slotState,
			IMultiEngineReelsLinesObject reelsLinesObject, ILineModelProvider lineModelProvider,
			IGraphicsSlotParams slotParams, IReelSoundModel soundModel,
			IGameConfig gameConfig, IResponseProvider<SpinResponse> spinResponseProvider, IFramePulse framePulse)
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
			// The action reads the providers at call time, so a spin response must already be
			// current, or the property access fails.
			return _framePulse.StartActionSafeAsync(new Slot377ScatterNoWinLineAction(
				_reelEngines.ReelEngines[0],
				_spinResponseProvider.Current.ViewReels,
				_spinResponseProvider.Current.WinLines,
				_lineModelProvider.LineModel,
				_reelsLinesObject.MultiLinesRenderObjects[0],
				GetRegularSpinConfig(),
				"repeated",
				_soundModel.GetWinSound(),
				_soundModel.GetStartSpinSound(),
				_slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList()
			)).WithCancellation(token);
		}

		/// <summary>
		/// During autospins the free-spin config is used. Otherwise the regular spin config is
		/// used.
		/// </summary>
		private ISpinConfig GetRegularSpinConfig()
		{
			return _slotState.IsAutospins
				? _gameConfig.FreeSpinConfig
				: _gameConfig.RegularSpinConfig;
		}
	}
}
