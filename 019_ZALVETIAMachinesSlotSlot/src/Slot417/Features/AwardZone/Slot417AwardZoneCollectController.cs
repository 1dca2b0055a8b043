/*
 * Builds and runs the timed animation sequences that show an award zone collecting icons and extra
 * respins on the reels, and keeps the footer's running win total in step.
 * ResizeAndCollectExtraRespinsAsync moves the zone to the first checkpoint of the current award
 * zone response, then dims each extra-respin icon and plays the respin counter effect.
 * CollectAsync walks the checkpoints in order and adds an L-shaped corner move between two
 * checkpoints when needed. Each collected cell adds its cash or jackpot amount to _winboxValue
 * while the sequence is being built. Both public methods also rewrite the collected cells in the
 * current spin response's ViewReels to dimmed icon ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone
{
	public class Slot417AwardZoneCollectController
	{
		/// <summary>
		/// Ids of sound nodes looked up in the sound scene. The durations below are passed straight
		/// to DelayAction, FooterAnimationDuration to the footer digit animation, and
		/// ResizeDuration to the zone MoveAction.
		/// </summary>
		private const string AzUpgradeRsSoundControlNode = "az_upgrade_rs";
		private const string ExtraRsWinSoundControlNode = "extra_rs_win";
		private const int FooterAnimationDuration = 400;
		private const int CollectIconAnimationDuration = 500;
		private const int CounterWinAnimationDuration = 700;
		private const int ResizeDuration = 500;
		private const int PopupDuration = 3250;

		private readonly IResponseProvider<Slot417MaasSpinModel> _responseProvider;
		private readonly IResponseProvider<Slot417MaasStartGameModel> _startGameResponseProvider;
		private readonly IResponseProvider<ISpinAwardZoneResponse> _spinAwardZoneResponse;
		private readonly ICashIconsController<CashIconItem> _cashIconController;
		private readonly ICustomReSpinsIndicatorController _customReSpinsIndicatorController;
		private readonly IAwardZoneController _awardZoneController;
		private readonly FooterSplashController _footerSplash;
		private readonly IJackpotPopupDataController _jackpotPopupDataController;
		private readonly IReelEngineHelper _reelEngineHelper;
		private readonly IFooterWithTotalWin _footer;
		private readonly Slot417MainConfig _mainConfig;
		private readonly IFramePulse _framePulse;
		private readonly IStageHolder _stageHolder;
		
		/// <summary>
		/// Resolved on first use, not in the constructor, so the sound scene lookup runs only once
		/// a sound is actually played or stopped.
		/// </summary>
		private readonly Lazy<SoundPlayerNode> _azUpgradeRsSoundNode;
		private readonly Lazy<SoundPlayerNode> _extraRsWinSoundNode;
		
		/// <summary>
		/// Running footer total. CollectAsync seeds it, and each CollectLocation call adds to it
		/// while the sequence is still being built, so each footer animation targets the total as
		/// it stood at that point in the build.
		/// </summary>
		private long _winboxValue;

		public Slot417AwardZoneCollectController(
			IResponseProvider<Slot417MaasSpinModel> responseProvider,
			IResponseProvider<ISpinAwardZoneResponse> spinAwardZoneResponse,
			FooterSplashController footerSplash,
			IFramePulse framePulse,
			IAwardZoneController awardZoneController,
			IReelEngineHelper reelEngineHelper,
			IFooterWithTotalWin footer,
			Slot417MainConfig mainConfig,
			ICashIconsController<CashIconItem> cashIconController,
			IResponseProvider<Slot417MaasStartGameModel> startGameResponseProvider,
			IJackpotPopupDataController jackpotPopupDataController,
			ICustomReSpinsIndicatorController customReSpinsIndicatorController,
			IStageHolder stageHolder,
			ISlotSceneProvider slotSceneProvider)
		{
			_responseProvider = responseProvider;
			_spinAwardZoneResponse = spinAwardZoneResponse;
			_footerSplash = footerSplash;
			_framePulse = framePulse;
			_awardZoneController = awardZoneController;
			_reelEngineHelper = reelEngineHelper;
			_footer = footer;
			_mainConfig = mainConfig;
			_cashIconController = cashIconController;
			_startGameResponseProvider = startGameResponseProvider;
			_jackpotPopupDataController = jackpotPopupDataController;
			_customReSpinsIndicatorController = customReSpinsIndicatorController;
			_stageHolder = stageHolder;
			_winboxValue = 0;
			
			_azUpgradeRsSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(AzUpgradeRsSoundControlNode).ExtractSound());
			_extraRsWinSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(ExtraRsWinSoundControlNode).ExtractSound());
		}

		/// <summary>
		/// The zone always moves to the first checkpoint's zone, whether or not the list is empty.
		/// After the move, all icon collections run in parallel, then the win sound is stopped,
		/// then the counter effect plays.
		/// </summary>
		public Task ResizeAndCollectExtraRespinsAsync(List<int> extraRespinsPositionsToCollect, CancellationToken token)
		{
			var actions = new List<AbstractIntervalAction>();
			var processMoveCheckpointActions = new List<AbstractIntervalAction>();
			// With positions to collect, the upgrade sound plays during the move and stops right
			// after it. The win sound is started as one member of the parallel collect step.
			if (extraRespinsPositionsToCollect.Any())
			{
				var parallelInterval = new ParallelInterval(new FuncIntervalAction(() => ZALVETIA.Machines.Shared.Utils.PlaySound(_azUpgradeRsSoundNode.Value), true),
					_awardZoneController.MoveAction(_spinAwardZoneResponse.Current.AwardZoneCheckpoints.Checkpoints.First().AwardZone, ResizeDuration));
				processMoveCheckpointActions.Add(parallelInterval);
				processMoveCheckpointActions.Add(new FuncIntervalAction(() => _azUpgradeRsSoundNode.Value.Stop(), true));
				actions.Add(new FuncIntervalAction(() => ZALVETIA.Machines.Shared.Utils.PlaySound(_extraRsWinSoundNode.Value), true));
			}
			else
			{
				processMoveCheckpointActions.Add(_awardZoneController.MoveAction(_spinAwardZoneResponse.Current.AwardZoneCheckpoints.Checkpoints.First().AwardZone, ResizeDuration));
				// Keeps the later ParallelInterval(actions) from being built with no members when
				// there is nothing to collect.
				actions.Add(new EmptyIntervalAction());
			}

			var processMoveCheckpointAction = new SequenceInterval(processMoveCheckpointActions);
			
			foreach (var position in extraRespinsPositionsToCollect)
			{
				// The drawable and the reel/line are read when the action is built. The dimmed
				// value is computed from them later, when setCollectedIconAction runs.
				var extraRespinIconIndex = _responseProvider.Current.ViewReels.GetIndex(position);
				var reelEngine = _reelEngineHelper.GetEngine(position);
				var anticipationIcon = reelEngine.GetForceStopedEntity(0, 0);
				var startAction = new FuncIntervalAction(() =>
				{
					reelEngine.StartAnimation(anticipationIcon, "anticipation");
				}, true);
				var stopAction = new FuncIntervalAction(() =>
				{
					reelEngine.StopAnimation(anticipationIcon, "anticipation");
				}, true);
				var setCollectedIconAction = new FuncIntervalAction(() =>
				{
					anticipationIcon.Set(reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), extraRespinIconIndex.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset);
					// Marks the cell as collected in the response reels too. Example: drawable 5
					// and offset 100 give entity 105, and the reel value becomes 105.
					_responseProvider.Current.ViewReels[extraRespinIconIndex.Reel][extraRespinIconIndex.Line] = extraRespinIconIndex.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset;
				}, true);
				// The anticipation animation plays for at least CollectIconAnimationDuration. It
				// is stopped before the drawable is swapped, so the dimmed icon is not shown while
				// it is still animating.
				var collectIcon = new SeriesAction(
					new ParallelInterval(startAction, new DelayAction(CollectIconAnimationDuration)),
					stopAction,
					setCollectedIconAction);
				actions.Add(collectIcon);
			}

			// The DelayAction holds this step for CounterWinAnimationDuration next to the
			// indicator call. With nothing collected, the step is an empty parallel action.
			var winBoxAnimationAction = extraRespinsPositionsToCollect.Any()
				? new ParallelInterval(new FuncIntervalAction(() => _customReSpinsIndicatorController.PlayExtraSpinsWonAsync(token), true), new DelayAction(CounterWinAnimationDuration))
				: new ParallelInterval(new EmptyIntervalAction());
			var seq = new SequenceInterval(
				new ParallelInterval(processMoveCheckpointAction, new DelayAction(ResizeDuration)),
				new ParallelInterval(actions),
				GetStopExtraRsWinSoundAction(extraRespinsPositionsToCollect),
				winBoxAnimationAction);
			
			return _framePulse.StartActionSafeAsync(seq, token).WithCancellation(token);
		}
		
		private AbstractIntervalAction GetStopExtraRsWinSoundAction(List<int> extraRespinsPositionsToCollect)
		{
			return extraRespinsPositionsToCollect.Any() ? new FuncIntervalAction(() => _extraRsWinSoundNode.Value.Stop(), true) : new EmptyIntervalAction();
		}

		/// <summary>
		/// Checkpoints must be non-empty, because First() throws on an empty list. Every
		/// checkpoint's collection is chained into one SeriesAction, so all of them run strictly
		/// one after another.
		/// </summary>
		public Task CollectAsync(List<AwardZoneCheckpointModel> checkpoints, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();
			var actions = new List<AbstractIntervalAction>();

			// Starts from the previous spin's accumulated free-spin win. If there is no previous
			// spin response, it falls back to the start-game accumulated win. Example: a previous
			// total of 1000 makes the first collected cash icon worth 200 animate the footer to
			// 1200.
			_winboxValue = _responseProvider.Previous?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin;
			
			var previousCheckpoint = checkpoints.First();
			foreach (var currentCheckpoint in checkpoints)
			{
				// On the first pass both variables hold the same checkpoint, so no intermediary
				// move is added before the first collection.
				if (previousCheckpoint != currentCheckpoint)
				{
					actions.Add(ProcessIntermediaryMoveCheckpoint(previousCheckpoint.AwardZone, currentCheckpoint.AwardZone));
				}
				
				actions.Add(CollectCheckpoint(currentCheckpoint));
				previousCheckpoint = currentCheckpoint;
			}
			
			return _framePulse.StartActionSafeAsync(new SeriesAction(actions), token).WithCancellation(token);
		} 
		
		private AbstractIntervalAction CollectCheckpoint(AwardZoneCheckpointModel checkpointModel)
		{
			// A checkpoint with nothing to collect adds no move either, so the zone only moves for
			// checkpoints that collect.
			if (!checkpointModel.CollectLocations.Any())
			{
				return new EmptyIntervalAction();
			}
			
			var actions = new List<AbstractIntervalAction>();
			// The zone moves to this checkpoint first, then each location is collected in list
			// order. That order is also the order in which amounts add up in _winboxValue.
			actions.Add(_awardZoneController.MoveAction(checkpointModel.AwardZone, null));
			foreach (var collectLocation in checkpointModel.CollectLocations)
			{
				actions.Add(CollectLocation(checkpointModel.AwardZone, collectLocation));
			}
			
			return new SeriesAction(actions);
		}

		private AbstractIntervalAction ProcessIntermediaryMoveCheckpoint(AwardZoneModel from, AwardZoneModel to)
		{
			// A corner step is only needed when both coordinates change. A move along a single row
			// or column goes straight to the target.
			if (from.Location.X == to.Location.X || from.Location.Y == to.Location.Y)
			{
				return new EmptyIntervalAction();
			}
			
			// The corner keeps the old X and takes the new Y. Example: moving from (2,1) to (4,3)
			// first passes through (2,3) at the old size, then CollectCheckpoint moves on to
			// (4,3).
			var awardZoneModel = new AwardZoneModel()
			{
				Size = from.Size,
				Location = new Point(from.Location.X, to.Location.Y)
			};
			return _awardZoneController.MoveAction(awardZoneModel, null);
		}

		private AbstractIntervalAction CollectLocation(AwardZoneModel awardZoneModel, Point locationToCollect)
		{
			// Locations use Y as the reel and X as the line. This matches ViewReels[reel][line]
			// and GetEngine(reel, line) as used in ResizeAndCollectExtraRespinsAsync.
			var viewReels = _responseProvider.Current.ViewReels;
			var collectedIconIndex = viewReels.GetIndex(viewReels.GetPosition(locationToCollect.Y, locationToCollect.X));
			var reelEngine = _reelEngineHelper.GetEngine(locationToCollect.Y, locationToCollect.X);
			var anticipationIcon = reelEngine.GetForceStopedEntity(0, 0);
			long amount = 0;
			AbstractIntervalAction showJackpotPopupAction = new EmptyIntervalAction();
			// A cash icon takes its TotalWin from the first cash icon item with the same icon id.
			// A jackpot icon counts only if a personal jackpot reward was triggered at this exact
			// location. Any other icon adds 0, but its footer still animates to the unchanged
			// total.
			if (_mainConfig.Icons.CashIcons.Any(x => x == collectedIconIndex.DrawableIndex))
			{
				amount = _cashIconController.Icons.First(i => i.IconId == collectedIconIndex.DrawableIndex).TotalWin;
			}
			else if (_mainConfig.Icons.JackpotIcons.Any(x => x == collectedIconIndex.DrawableIndex) && _responseProvider.Current.PersonalJackpot.RewardData.Any(x => x.TriggerData.IconLocation.X == locationToCollect.X && x.TriggerData.IconLocation.Y == locationToCollect.Y))
			{
				var jackpotIconRewardData = _responseProvider.Current.PersonalJackpot.RewardData.First(x => x.TriggerData.IconLocation.X == locationToCollect.X && x.TriggerData.IconLocation.Y == locationToCollect.Y);
				amount = jackpotIconRewardData.Amount;
				// The popup runs on the current stage's cancellation token, not the collect token.
				// It lasts at least PopupDuration and starts only after the icon has been dimmed.
				showJackpotPopupAction = new ParallelInterval(new LazyTaskAction(token => _jackpotPopupDataController.ShowJackpotPopupAsync(jackpotIconRewardData.JackpotId, jackpotIconRewardData.Amount, token), _stageHolder.CurrentStage.StageCancellationToken),
					new DelayAction(PopupDuration));
			}

			// This runs while the sequence is being built, so updateFooterAmountAction captures
			// the total including this cell. Example: 1000 plus 200 plus a 500 jackpot gives
			// footer targets of 1200, then 1700.
			_winboxValue += amount;
			var winAction = _awardZoneController.WinAction(awardZoneModel);
			var startAction = new FuncIntervalAction(() =>
			{
				reelEngine.StartAnimation(anticipationIcon, "anticipation");
			}, true);
			var stopAction = new FuncIntervalAction(() =>
			{
				reelEngine.StopAnimation(anticipationIcon, "anticipation");
			}, true);
			var updateFooterAmountAction = ActionHelpers.GetAnimateTextLabelDigitAction(_footer.TotalWinText, _winboxValue, FooterAnimationDuration);
			var footerSplashAction = _footerSplash.PlayFooterSplashAction();
			var setCollectedIconAction = new FuncIntervalAction(() =>
			{
				anticipationIcon.Set(reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), collectedIconIndex.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset);
				_responseProvider.Current.ViewReels[locationToCollect.Y][locationToCollect.X] = collectedIconIndex.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset;
			}, true);

			// The zone win effect, icon anticipation, footer count-up and splash start together,
			// and the group lasts at least CollectIconAnimationDuration. After that the animation
			// stops, the icon and the response reels are dimmed, and any jackpot popup shows.
			var collectSequence = new SequenceInterval(
				new ParallelInterval(
					new ParallelInterval(winAction, startAction, updateFooterAmountAction, footerSplashAction),
					new DelayAction(CollectIconAnimationDuration)),
				stopAction,
				setCollectedIconAction,
				showJackpotPopupAction);
			return collectSequence;
		}
	}
}
