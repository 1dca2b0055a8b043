/*
 * Plays the surprise gorilla wilds feature: a video from the banana feature scene runs beside a
 * hold on the spin button, and after a fixed delay every surprise icon on the visible reels
 * animates and is replaced by the icon nine indexes higher. Initialize must be called before
 * StartAnimation, because it resolves the reel engine, icon model, drawable component index and
 * transform sound node. The video scene is unloaded once the whole sequence ends, and the returned
 * task then completes.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
	internal class WildMonkeysSurpriseCorillaWildsAnimation : WildMonkeysAnimationBase
	{
		/// <summary>
		/// Substitution happens this many milliseconds before an icon's animation ends, and the
		/// entity's drawable index is switched once that time has passed.
		/// </summary>
		private const int SHOW_SUBSTITUTE_TIME_OFFSET = 100;
		/// <summary>
		/// Icon transforms begin 4400 ms after the video starts, since both run inside the same
		/// parallel block.
		/// </summary>
		private const int TRANSFORM_ICONS_DELAY = 4400;
		private const string FEATURE_SCENE_PATH = "slot/features/banana.object";
		private const string FEATURE_VIDEO_ID = "gorila_banana_video";
		private const string HI_TO_WILDS_ID = "hi_to_wilds";

		ReelEngine _reelEngine;
		IIconModel _iconModel;
		BaseReelsGame _reelsGame;
		Evtero.Entities.Index _drawableIndex;

		SoundPlayerNode _transformSound;

		public WildMonkeysSurpriseCorillaWildsAnimation(LoadContext context) : base(context)
		{
		}

		public void Initialize(BaseReelsGame reelsGame)
		{
			_reelsGame = reelsGame;
			_reelEngine = reelsGame.ReelEngine;
			_iconModel = _context.GameEnvironment.IconModel;

			_drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

			// Takes the first SoundPlayerNode under the node with this id; First throws if there
			// is none.
			_transformSound = _gameScene.FindById<AbstractNode>(HI_TO_WILDS_ID).FindByType<SoundPlayerNode>().First();
		}

		AbstractIntervalAction GetTransformActions(SpinResponse response)
		{
			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

			for (int reelIndex = 0; reelIndex < response.ViewReels.Count; reelIndex++)
			{
				for (int lineIndex = 0; lineIndex < response.ViewReels[reelIndex].Count; lineIndex++)
				{
					int iconIndex = response.ViewReels[reelIndex][lineIndex];

					if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(iconIndex))
					{
						// Copies are needed because a for-loop variable is shared across
						// iterations, so lambdas capturing reelIndex or lineIndex would see their
						// final values.
						int rIndex = reelIndex;
						int lIndex = lineIndex;
						Entity iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);

						// Length of the icon's animated action under the empty key, e.g. 1500 ms
						// puts the substitution at 1400 ms and the drawable change at 1500 ms.
						int duration = (int)_iconModel.Icon(iconIndex, true).GetActions()[string.Empty].DurationInMilliseconds;

						// Stop followed by Play restarts the transform sound; all collected
						// actions start together in one parallel block.
						actions.Add(new FuncIntervalAction(() => { _transformSound.Stop(); }));
						actions.Add(new FuncIntervalAction(() => { _transformSound.Play(); }));
						actions.Add(new FuncIntervalAction(() => { _reelEngine.StartAnimation(iconEntity, string.Empty); }));

						// A surprise icon with index i is replaced by index i + 9, first through a
						// substitute entity and then on the entity itself.
						actions.Add(new SequenceInterval(
							new EmptyIntervalAction() { DurationInMilliseconds = (duration - SHOW_SUBSTITUTE_TIME_OFFSET) },
							new FuncIntervalAction(() => { _reelsGame.ReelEngine.SubstituteEntity(rIndex, lIndex, iconIndex, iconIndex + 9, true); }),
							new EmptyIntervalAction() { DurationInMilliseconds = SHOW_SUBSTITUTE_TIME_OFFSET },
							new FuncIntervalAction(() => { iconEntity.Set(_drawableIndex, iconIndex + 9); })));

					}
					else if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(iconIndex + 8))
					{
						// Handles icons eight indexes below a surprise index; they play their
						// "feature" animation and are not substituted.
						Entity iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);
						actions.Add(new FuncIntervalAction(() => { _reelEngine.StartAnimation(iconEntity, "feature"); }));
					}
				}
			}

			// After every transform finishes, substitute-marker entities are removed and all reel
			// animations are stopped.
			return new SequenceInterval(
				new ParallelInterval(actions),
				new FuncIntervalAction(() => { _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker); }),
				new FuncIntervalAction(() => { _reelEngine.StopAllAnimations(); }));
		}

		public Task StartAnimation(SpinResponse response)
		{
			SequenceInterval seq = new SequenceInterval(
				new ParallelInterval(
					GetHoldSpinButtonAction(),
					ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
					new SequenceInterval(
						new EmptyIntervalAction(){ DurationInMilliseconds = TRANSFORM_ICONS_DELAY },
						GetTransformActions(response))),
				new FuncIntervalAction(UnLoadVideoScene));
			return StartActionAsync(_gameScene, seq);
		}

		protected override void CorrectVideoPosition(GameComponent videoScene)
		{
			// Draw order is 10 on iPad and 1 elsewhere, and the scene is then centered full
			// screen.
			videoScene.DrawOrder = Utils.IsIPad ? 10 : 1;
			Utils.CenterSceneFullPosition(videoScene, null);
		}
	}
}
