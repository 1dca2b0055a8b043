/*
 * Builds the action sequence that stops the reels after a regular spin, one reel at a time in
 * index order. Each reel may be served by several single-reel engines, which are stopped in
 * parallel. Landing delays, joker anticipation and per-reel anticipators apply only to normal
 * spins and are all skipped under fast spin. When the award zone reports joker anticipation, its
 * sound and anticipation state start just before reel 1 stops, then fade out and return to idle
 * after every reel has stopped. The looped start-spin sound is faded at the end, depending on
 * CanStopBgSpinSound.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using static ZALVETIA.Machines.Slot.Actions.ActionBuilder<ZALVETIA.Machines.Slot.Actions.SlotStopActionBuilder>;
using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using Evtero;
using Evtero.Scene.V3;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
	public class Slot417StopRegularSpinActionProvider : ISlotActionProvider
	{
		private const int ReelWithJoker = 0;
		private const int JokerAnticipationReelStart = 1;
		private const string AnticipationRsSoundControlNode = "anticipationRS";

		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly AwardZoneDataProvider _awardZoneDataProvider;
		private readonly ISlotStateProvider _slotStateProvider;
		private readonly IAwardZoneController _awardZoneController;
		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IAnticipationConfig _anticipationConfig;
		private readonly IReelSoundModel _soundModel;
		private IList<ILandingAnimator> _landingAnimators;
		private readonly IReelEngineHelper _reelEngineHelper;
		private readonly IMultiEngineResponseHolder _responseHolder;
		private readonly Slot417MainConfig _mainConfig;
		private readonly Slot417AnticipatorHolder _anticipatorHolder;
		private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

		/// <summary>
		/// The node is looked up on first use rather than in the constructor, so the sound scene
		/// must contain a control node with this id by the time joker anticipation first plays.
		/// </summary>
		private readonly Lazy<SoundPlayerNode> _anticipationRsSoundNode;
		private readonly ICondition _isFreeSpinsStartCondition;
		private readonly ICondition _isReSpinStartCondition;

		public Slot417StopRegularSpinActionProvider(IReelSoundModel soundModel,
					IMultiReelEngine multiReelEngine, 
					IResponseProvider<SpinResponse> responseProvider,
					IList<ILandingAnimator> landingAnimators, 
					ISlotStateProvider slotStateProvider, 
					IMultiEngineResponseHolder responseHolder, 
					IReelEngineHelper reelEngineHelper,
					IAwardZoneController awardZoneController, 
					AwardZoneDataProvider awardZoneDataProvider,
					Slot417MainConfig mainConfig,
					Slot417AnticipatorHolder anticipatorHolder, 
					IAnticipationConfig anticipationConfig,
					ISlotFastSpinConditionProvider fastSpinConditionProvider,
					ISlotSceneProvider slotSceneProvider,
					IConditionProvider conditionProvider)
		{
			_soundModel = soundModel;
			_multiReelEngine = multiReelEngine;
			_responseProvider = responseProvider;
			_landingAnimators = landingAnimators;
			_slotStateProvider = slotStateProvider;
			_responseHolder = responseHolder;
			_reelEngineHelper = reelEngineHelper;
			_awardZoneController = awardZoneController;
			_awardZoneDataProvider = awardZoneDataProvider;
			_mainConfig = mainConfig;
			_anticipatorHolder = anticipatorHolder;
			_anticipationConfig = anticipationConfig;
			_fastSpinConditionProvider = fastSpinConditionProvider;
			_anticipationRsSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(AnticipationRsSoundControlNode).ExtractSound());
			// Both conditions are fetched once here by name and then checked on every GetAction
			// call through CanStopBgSpinSound.
			_isFreeSpinsStartCondition = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
			_isReSpinStartCondition = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
		}
		
		public AbstractIntervalAction GetAction()
		{
			// Landing animators receive the current and previous responses, only in normal spins,
			// before their per-reel delays are queried below.
			if (IsNormalSpin())
			{
				BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
			}

			// Joker anticipation is checked on reel 0 with the config's joker icon, and it never
			// applies under fast spin.
			var hasAnticipation = _awardZoneController.HasAnticipation(0, _mainConfig.Icons.Joker) && IsNormalSpin();

			var actions = new List<AbstractIntervalAction>();

			for (int i = 0; i < _mainConfig.ParamsConfig.ReelCount; i++)
			{
				// These actions are inserted before reel 1's stop actions, so the sound and the
				// award zone change follow reel 0's queued stop.
				if (i == JokerAnticipationReelStart && hasAnticipation)
				{
					var anticipationStart = new ParallelInterval(new FuncIntervalAction(() =>
						{
							Utils.PlaySound(_anticipationRsSoundNode.Value);
						}),
						new FuncIntervalAction(() =>
						{
							_awardZoneController.AnticipationState(_awardZoneDataProvider.GetSpinAwardZone());
						}));
					actions.Add(anticipationStart);
				}

				var reelStopAnimators = _reelEngineHelper.GetEngineIndexes(i).ToList();
				// Takes the largest landing delay over all engines of this reel and all animators;
				// Max throws if the reel has no engines or there are no landing animators. For
				// example, delays 0, 200 and 350 give 350 for every engine of the reel.
				var maxDelay = reelStopAnimators.Max(x => 
					_landingAnimators.Max(l => l.GetDelayForReel(x, 1)));
					
				actions.AddRange(CreateEnginesStopForReel(i, reelStopAnimators, maxDelay));
			}

			// The looped start sound is kept playing while autospins or free spins are active,
			// unless a free-spin start or a re-spin start is pending.
			if (CanStopBgSpinSound())
			{
				actions.Add(new FadeStopSoundAction(_soundModel.GetStartSpinSound().ToSoundWrapper()));
			}
			
			if (hasAnticipation)
			{
				var anticipationStop = new ParallelInterval(new FadeStopSoundAction(_anticipationRsSoundNode.Value.ToSoundWrapper()),
												   new FuncIntervalAction(() =>
													   _awardZoneController.IdleState(_awardZoneDataProvider.GetSpinAwardZone())));
				actions.Add(anticipationStop);
			}

			// Every reel adds at least its stop action, so the empty fallback is reached only when
			// ReelCount is zero.
			if (actions.Count > 0)
			{
				return new SeriesAction(actions);
			}
			
			return new SeriesAction(new EmptyIntervalAction(0));
		}

		private bool CanStopBgSpinSound()
		{
			return (!_slotStateProvider.IsAutospins &&
				!_slotStateProvider.IsFreespins) ||
				_isFreeSpinsStartCondition.IsSatisfied() ||
				_isReSpinStartCondition.IsSatisfied();
		}
		
		/// <summary>
		/// With an anticipator on this reel in a normal spin, the order is: start the anticipator
		/// asynchronously, wait the configured anticipation duration, stop the reel's engines, then
		/// stop the anticipator.
		/// </summary>
		private List<AbstractIntervalAction> CreateEnginesStopForReel(int reelIndex, List<int> stopReelEngines, int landingReelDelay)
		{
			var result = new List<AbstractIntervalAction>();

			var afterStopActions = new List<AbstractIntervalAction>();
			if (_anticipatorHolder.HasAnticipation(reelIndex) && IsNormalSpin())
			{
				result.Add(_anticipatorHolder.GetStartAnticipatorAsyncAction(reelIndex));
				afterStopActions.Add(_anticipatorHolder.GetStopAnticipatorAction());
				result.Add(new DelayAction((float)_anticipationConfig.Duration));
			}
			
			result.Add(GetStopReelsAction(stopReelEngines, landingReelDelay));
			result.AddRange(afterStopActions);

			return result;
		}

		private AbstractIntervalAction GetStopReelsAction(List<int> stopReelEngines, int landingReelDelay)
		{
			var perReelStopActions = new List<AbstractIntervalAction>();
			foreach (int engineIndex in stopReelEngines)
			{
				// Each engine stops its reel 0 on the response symbols and waits the shared
				// landing delay only in normal spins. It then waits for the reel to stop, clears
				// its anticipations and waits for the whole engine to stop. All engines of the
				// reel run in parallel.
				var perReelAction = new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel)
					.AddReelStopSound()
					.AddSingleReelStopAction(0,
						(rb, index) => rb.AddReelStop(_responseHolder.SubViewReels[engineIndex][0]) //engines margin of reel is 1, so all engines has reel zero
							.AddDelayIf(landingReelDelay, IsNormalSpin)
							.AddWaitReelStop()
							.AddStopAllAnticipations()
					)
					.AddWaitSlotStop()
					.Build();

				perReelStopActions.Add(perReelAction);
			}

			return new ParallelInterval(perReelStopActions);
		}

		/// <summary>
		/// A normal spin here means fast spin is off, and this gates landing processing, landing
		/// delays and every anticipation.
		/// </summary>
		private bool IsNormalSpin()
		{
			return !_fastSpinConditionProvider.IsFastSpinEnabled();
		}
	}
}
