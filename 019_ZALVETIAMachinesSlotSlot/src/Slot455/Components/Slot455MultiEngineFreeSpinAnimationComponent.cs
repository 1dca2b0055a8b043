/*
 * Builds the reel start and stop animations for free spins on a multi-engine slot, taking all
 * timings from the game config's FreeSpinConfig. Both builders are driven by the first reel
 * engine, and the start builder also uses the first lines render object. The start sequence still
 * stops the animations on every engine before the reels move. In the stop sequence each reel lands
 * on the view reels of the response provider's current response, then waits for the configured
 * stop delay plus the sum of all landing animator delays for that reel.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Components
{
	internal class Slot455MultiEngineFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
	{
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private IList<ILandingAnimator> _landingAnimators;

		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IGameConfig _gameConfig;
		private readonly IReelSoundModel _soundModel;
		private readonly IMultiEngineReelsLinesObject _linesObject;

		public Slot455MultiEngineFreeSpinAnimationComponent(IMultiReelEngine multiReelEngine, IGameConfig gameConfig, IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject, IList<ILandingAnimator> landingAnimators, IResponseProvider<SpinResponse> responseProvider)
		{
			_multiReelEngine = multiReelEngine;
			_gameConfig = gameConfig;
			_soundModel = soundModel;
			_linesObject = linesObject;
			_landingAnimators = landingAnimators;
			_responseProvider = responseProvider;
		}

		public override void Initialize()
		{
			base.Initialize();

			// The transitions into and out of free spins both get a zero-length action, so they
			// add no animation time.
			GameStateMachine.StopToFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0f));
			GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0f));
		}

		protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
		{
			return new SlotStartActionBuilder(_multiReelEngine.ReelEngines.First(), _soundModel, _linesObject.MultiLinesRenderObjects.First(), _gameConfig.FreeSpinConfig, BuildType.Simple)
				.AddCustom(new FuncIntervalAction(delegate
				{
					// Clears the running animations of every engine, not only the first one,
					// before the lines are cleared and the reels start.
					_multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations());
				}, true))
				.AddClearLines()
				.AddReelsStart(delegate(SingleReelStartActionBuilder b, int i)
				{
					// Each reel starts with the free-spin acceleration, speed and start delay, and
					// the sequence waits until that reel has accelerated.
					b.AddStartSpinWithDelayBetweenReels(_gameConfig.FreeSpinConfig.AccelerationDuration, _gameConfig.FreeSpinConfig.SpinSpeed, _gameConfig.FreeSpinConfig.SpinStartDelay, 1)
					.AddWaitReelAccelerated();
				}, BuildType.Simple)
				.Build();
		}

		protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
		{
			return new SlotStopActionBuilder(_multiReelEngine.ReelEngines.First(), _soundModel, BuildType.Detailed)
				.AddReelStopSound()
				.AddReelStopAction(delegate(SingleReelStopActionBuilder rb, int reelIndex)
				{
					// Example: with a SpinStopDelay of 0.2 and two landing animators reporting 0.1
					// and 0.3 for a reel, that reel waits 0.2 and then 0.4 after it stops. The
					// first argument to GetDelayForReel is always 0.
					rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
					.AddDelay(_gameConfig.FreeSpinConfig.SpinStopDelay)
					.AddDelay(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)));
				}, BuildType.Simple)
				.AddWaitSlotStop()
				.Build();
		}
	}
}
