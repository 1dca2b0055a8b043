/*
 * Board view for one Lornetra challenge board, loaded as a scene object whose path is filled in by
 * the resource attribute. It collects twenty-eight spot nodes into Spots in index order, so a spot
 * id from the model selects its node directly. It shows the character's remaining health as a
 * progress bar that fills as health drops, and SetUserProgress chooses between an instant update
 * and a hit animation synchronised with the character through a callback and a
 * TaskCompletionSource. The remaining methods post named events to scene state machines for glow,
 * start spot, card video and background sound. InitializeComponents resolves every node by id
 * before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Lornetra;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Boards
{
	[DynamicSceneResource("{LornetraBoardGame}/Boards/sceneBoard_{0}.object")]
	public class LornetraBoardUiControl : InfinityChallengeBoardBase
	{
  #region Constants

		/// <summary>
		/// Duration passed to the progress animator for each health bar interpolation.
		/// </summary>
		private const int HealthAnimationTime = 800;

  #endregion

  #region Fields

		/// <summary>
		/// Set only by InitializeBoardInfo; BoardType returns the enum default until then.
		/// </summary>
		private InfinityChallengeBoardType _boardType;
		/// <summary>
		/// Null until AttachLornetraCharacter; both branches of SetUserProgress use it, so the
		/// character must be attached first.
		/// </summary>
		private LornetraCharacter _lornetraCharacter;
		/// <summary>
		/// Driven by the game's frame pulse, so the bar interpolation advances once per frame.
		/// </summary>
		private readonly Animator _progressAnimator;

  #endregion

  #region Properties

		/// <summary>
		/// Last health value rendered; it starts at 0 and is compared with the next remaining value
		/// to pick animated or instant rendering.
		/// </summary>
		public int LornetraHealth { get; private set; }
		public override InfinityChallengeBoardType BoardType => _boardType;
		public override AbstractNode RootNode => this;
		public override ContainerNode UserAvatarHolder => _playerHolder;
		public override ContainerNode MissionCardHolder => _missionCardHolder;

  #endregion

  #region Constructors

		public LornetraBoardUiControl(AbstractNode node, Game game) : base(node)
		{
			_progressAnimator = new Animator(game.FramePulse);
		}

  #endregion

  #region AbstractNode Overrides

		protected override void OnInitialize()
		{
			base.OnInitialize();
			// Added in id order so Spots[n] is the node spot_n, which InitializeSpotsAsync relies
			// on when indexing by SpotId.
			Spots.Add(_spot_0);
			Spots.Add(_spot_1);
			Spots.Add(_spot_2);
			Spots.Add(_spot_3);
			Spots.Add(_spot_4);
			Spots.Add(_spot_5);
			Spots.Add(_spot_6);
			Spots.Add(_spot_7);
			Spots.Add(_spot_8);
			Spots.Add(_spot_9);
			Spots.Add(_spot_10);
			Spots.Add(_spot_11);
			Spots.Add(_spot_12);
			Spots.Add(_spot_13);
			Spots.Add(_spot_14);
			Spots.Add(_spot_15);
			Spots.Add(_spot_16);
			Spots.Add(_spot_17);
			Spots.Add(_spot_18);
			Spots.Add(_spot_19);
			Spots.Add(_spot_20);
			Spots.Add(_spot_21);
			Spots.Add(_spot_22);
			Spots.Add(_spot_23);
			Spots.Add(_spot_24);
			Spots.Add(_spot_25);
			Spots.Add(_spot_26);
			Spots.Add(_spot_27);
		}

  #endregion

  #region Public Methods

		public void InitializeHolder(AbstractNode dicesNode)
		{
			// The dice node is parented under dicesContainer inside the dices group.
			_dicesContainer.AddChild(dicesNode);
		}

		public async Task SetUserProgress(int remaining, int initial)
		{
			// Max is reset to initial on every call, before any rendering, so RenderProgress
			// always inverts against the current total.
			_missionProgress.Numeric.Max = initial;

			// LornetraHealth starts at 0, so the first call always takes the instant branch and sets
			// the starting value.
			if (remaining < LornetraHealth)
			{
				// Completed only by the onDone callback of AnimateProgressBar, so awaiting it
				// waits for the bar animation to end.
				var tcs = new TaskCompletionSource<Unit>();
				// The callback clears itself, so a later hit does not replay this animation with a
				// stale remaining value.
				_lornetraCharacter.OnLornetraHitted = () =>
				{
					AnimateProgressBar(LornetraHealth, remaining, tcs);
					_lornetraCharacter.OnLornetraHitted = null;
				};
				// If the character never calls OnLornetraHitted, tcs is never completed and the await
				// on tcs.Task below never returns.
				await _lornetraCharacter.UpdateHealthAsync(remaining, initial);

				// At zero health the character flies out before the health field is updated and
				// the bar animation is awaited.
				if (remaining == 0)
				{
					await _lornetraCharacter.FlyOutAnimAsync();
				}

				// LornetraHealth is updated only after the character animations. The hit callback
				// reads it, so the bar animates from the old value to remaining.
				LornetraHealth = remaining;
				await tcs.Task;
			}
			else
			{
				// Taken when remaining equals or exceeds the stored health: no animation, glow
				// reset, bar and character set directly.
				Glow_Default();
				RenderProgress(remaining);
				LornetraHealth = remaining;
				_lornetraCharacter.UpdateHealth(remaining, initial);
			}
		}

		private void AnimateProgressBar(float from, float to, TaskCompletionSource<Unit> animationFinishedTcs)
		{
			Glow_StartGlow();
			// Example: from 10 to 6 interpolates the value over HealthAnimationTime and
			// RenderProgress turns each step into bar fill.
			_progressAnimator.LinearInterpolationWithDone(HealthAnimationTime, from, to, RenderProgress,
				onDone: () =>
				{
					Glow_HideGlow();
					// TrySetResult leaves the task completed without throwing if it already was.
					animationFinishedTcs.TrySetResult(Unit.Nothing);
				});
		}

		public void AttachLornetraCharacter(LornetraCharacter lornetraCharacter)
		{
			_lornetraCharacter = lornetraCharacter;
			// The character becomes a child of the placeholder node inside the board scene.
			_lornetra_placeholder.AddChild(_lornetraCharacter);
		}

		private void RenderProgress(float current)
		{
			// The bar shows damage, not health: with Max 10 and current 7 the value is 3, and
			// current 0 fills it to 10.
			_missionProgress.Numeric.Value = _missionProgress.Numeric.Max - current;
		}

		public Task FullFillProgressAnimAsync()
		{
			// Awaitable form of Progress_ProgressIncrease, posting the same event to the progress
			// node.
			return _progress.PostStateMachineEventAsync("progressIncrease");
		}

		public void InitializeBoardInfo(InfinityChallengeBoardType boardType)
		{
			_boardType = boardType;
		}

		public Task InitializeSpotsAsync(Dictionary<InternalSpotInfo, UiControl> spots)
		{
			foreach (var kvp in spots)
			{
				var info = kvp.Key;
				var uiControl = kvp.Value;
				// SpotId must be one of the indices 0 to 27 registered in OnInitialize; the work
				// is synchronous and a completed task is returned.
				Spots[info.SpotId].AddChild(uiControl);
			}
			return Task.CompletedTask;
		}

		public override Task OpenRewardCardAsync()
		{
			// Reward and mission cards share the cardWinVideo node and differ only by the posted
			// event name.
			return _cardWinVideo.PostStateMachineEventAsync("reward");
		}

		public override Task OpenMissionCardAsync()
		{
			return _cardWinVideo.PostStateMachineEventAsync("mission");
		}

		public override void ActivateStartState()
		{
			// The start state hides spot 0 and the progress state shows it again.
			_spot_0.Visible = false;
		}

		public override void ActivateProgressState()
		{
			_spot_0.Visible = true;
		}

		public override Task ActivateFinishState()
		{
			// Posts finish and returns a task for the caller to await, while StartSpotAnim_Finish
			// only sends the same event.
			return _startSpotAnim.PostStateMachineEventAsync("finish");
		}

		public override void PlayMusic()
		{
			BgSound_Play();
		}

		public override void StopMusic()
		{
			BgSound_Mute();
		}

  #endregion

	 #region Methods

		/// <summary>
		/// These wrappers send events without waiting for the state machine to finish, unlike the
		/// PostStateMachineEventAsync calls above.
		/// </summary>
		public void Progress_ProgressDecrease()
		{
			_progress.StateMachine.SendEvent("progressDecrease");
		}

		public void Progress_ProgressIncrease()
		{
			_progress.StateMachine.SendEvent("progressIncrease");
		}

		public void Glow_Default()
		{
			_glow.StateMachine.SendEvent("default");
		}

		public void Glow_StartGlow()
		{
			_glow.StateMachine.SendEvent("start_glow");
		}

		public void Glow_HideGlow()
		{
			_glow.StateMachine.SendEvent("hide_glow");
		}

		public void StartSpotAnim_Init()
		{
			_startSpotAnim.StateMachine.SendEvent("init");
		}

		public void StartSpotAnim_Start()
		{
			_startSpotAnim.StateMachine.SendEvent("start");
		}

		public void StartSpotAnim_Finish()
		{
			_startSpotAnim.StateMachine.SendEvent("finish");
		}

		public void StartSpotAnim_Idle()
		{
			_startSpotAnim.StateMachine.SendEvent("idle");
		}

		public void CardWinVideo_Default()
		{
			_cardWinVideo.StateMachine.SendEvent("default");
		}

		public void CardWinVideo_Reward()
		{
			_cardWinVideo.StateMachine.SendEvent("reward");
		}

		public void CardWinVideo_Mission()
		{
			_cardWinVideo.StateMachine.SendEvent("mission");
		}

		public void BgSound_Play()
		{
			_bgSound.StateMachine.SendEvent("play");
		}

		public void BgSound_Mute()
		{
			_bgSound.StateMachine.SendEvent("mute");
		}

  #endregion

  #region FSM Constants

		/// <summary>
		/// These constants hold the same strings the methods above pass as literals; the methods do
		/// not read them, so editing one leaves the other unchanged.
		/// </summary>
		public static class States
		{
			public const string ProgressDecrease = "progressDecrease";
			public const string ProgressIncrease = "progressIncrease";
			public const string Default = "default";
			public const string StartGlow = "start_glow";
			public const string HideGlow = "hide_glow";
			public const string Init = "init";
			public const string Start = "start";
			public const string Finish = "finish";
			public const string Idle = "idle";
			public const string Reward = "reward";
			public const string Mission = "mission";
			public const string Play = "play";
			public const string Mute = "mute";
		}

		#endregion

  #region Auto generated. Do not modify code below!
#pragma warning disable 0169, 0649
		/// <summary>
		/// Nested lookups search inside nodes resolved earlier in this method, so missionProgress
		/// needs progress, glow needs missionProgress and dicesHolder needs dicesContainer assigned
		/// first.
		/// </summary>
		protected override void InitializeComponents()
		{
			_spot_7=_sceneObject.FindById<ControlNode>("spot_7");
			_spot_8=_sceneObject.FindById<ControlNode>("spot_8");
			_spot_9=_sceneObject.FindById<ControlNode>("spot_9");
			_spot_10=_sceneObject.FindById<ControlNode>("spot_10");
			_spot_11=_sceneObject.FindById<ControlNode>("spot_11");
			_spot_12=_sceneObject.FindById<ControlNode>("spot_12");
			_spot_13=_sceneObject.FindById<ControlNode>("spot_13");
			_spot_14=_sceneObject.FindById<ControlNode>("spot_14");
			_spot_15=_sceneObject.FindById<ControlNode>("spot_15");
			_spot_16=_sceneObject.FindById<ControlNode>("spot_16");
			_spot_17=_sceneObject.FindById<ControlNode>("spot_17");
			_spot_6=_sceneObject.FindById<ControlNode>("spot_6");
			_spot_18=_sceneObject.FindById<ControlNode>("spot_18");
			_spot_19=_sceneObject.FindById<ControlNode>("spot_19");
			_spot_20=_sceneObject.FindById<ControlNode>("spot_20");
			_spot_5=_sceneObject.FindById<ControlNode>("spot_5");
			_spot_4=_sceneObject.FindById<ControlNode>("spot_4");
			_spot_3=_sceneObject.FindById<ControlNode>("spot_3");
			_spot_2=_sceneObject.FindById<ControlNode>("spot_2");
			_spot_1=_sceneObject.FindById<ControlNode>("spot_1");
			_spot_0=_sceneObject.FindById<ControlNode>("spot_0");
			_spot_27=_sceneObject.FindById<ControlNode>("spot_27");
			_spot_26=_sceneObject.FindById<ControlNode>("spot_26");
			_spot_25=_sceneObject.FindById<ControlNode>("spot_25");
			_spot_24=_sceneObject.FindById<ControlNode>("spot_24");
			_spot_23=_sceneObject.FindById<ControlNode>("spot_23");
			_spot_22=_sceneObject.FindById<ControlNode>("spot_22");
			_spot_21=_sceneObject.FindById<ControlNode>("spot_21");
			_lornetra_placeholder=_sceneObject.FindById<ControlNode>("lornetra_placeholder");
			_progress=_sceneObject.FindById<ControlNode>("progress");
			_dices=_sceneObject.FindById<ControlNode>("dices");
			_startSpotAnim=_sceneObject.FindById<ControlNode>("startSpotAnim");
			_cardWinVideo=_sceneObject.FindById<ControlNode>("cardWinVideo");
			_missionCardHolder=_sceneObject.FindById<ControlNode>("missionCardHolder");
			_bgSound=_sceneObject.FindById<ControlNode>("bgSound");
			_missionProgress=_progress.FindById<ProgressBarNode>("missionProgress");
			_gdfgda=_progress.FindById<RenderStatesNode>("gdfgda");
			_dicesContainer=_dices.FindById<ControlNode>("dicesContainer");
			_playerHolder=_startSpotAnim.FindById<ControlNode>("playerHolder");
			_glow=_missionProgress.FindById<ControlNode>("glow");
			_dicesHolder=_dicesContainer.FindById<ControlNode>("dicesHolder");
			// The base lookup runs only after every node of this board has been resolved.
			base.InitializeComponents();
		}

#pragma warning restore 0169, 0649
		protected ControlNode _spot_7;
		protected ControlNode _spot_8;
		protected ControlNode _spot_9;
		protected ControlNode _spot_10;
		protected ControlNode _spot_11;
		protected ControlNode _spot_12;
		protected ControlNode _spot_13;
		protected ControlNode _spot_14;
		protected ControlNode _spot_15;
		protected ControlNode _spot_16;
		protected ControlNode _spot_17;
		protected ControlNode _spot_6;
		protected ControlNode _spot_18;
		protected ControlNode _spot_19;
		protected ControlNode _spot_20;
		protected ControlNode _spot_5;
		protected ControlNode _spot_4;
		protected ControlNode _spot_3;
		protected ControlNode _spot_2;
		protected ControlNode _spot_1;
		protected ControlNode _spot_0;
		protected ControlNode _spot_27;
		protected ControlNode _spot_26;
		protected ControlNode _spot_25;
		protected ControlNode _spot_24;
		protected ControlNode _spot_23;
		protected ControlNode _spot_22;
		protected ControlNode _spot_21;
		protected ControlNode _lornetra_placeholder;
		protected ControlNode _progress;
		protected ControlNode _dices;
		protected ControlNode _startSpotAnim;
		protected ControlNode _cardWinVideo;
		protected ControlNode _missionCardHolder;
		protected ControlNode _bgSound;
		protected ProgressBarNode _missionProgress;
		protected RenderStatesNode _gdfgda;
		protected ControlNode _dicesContainer;
		protected ControlNode _playerHolder;
		protected ControlNode _glow;
		protected ControlNode _dicesHolder;
  #endregion
	}
}
