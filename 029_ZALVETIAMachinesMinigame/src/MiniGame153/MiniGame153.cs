/*
 * Runs a two-wheel bonus minigame. CreateLoadingScreen queues the two wheel descriptions from the
 * config, and InitializeStartMessage uses the response's icon list to label each wheel's sectors.
 * Each enumeration of ConvertResponseToMessage takes the next wheel and attaches start and stop
 * animations built by WheelHelper. When a wheel stops, OnWheelStopped does one of two things: it
 * sets up the click for the next wheel's start button, or it sends the finish message and moves to
 * a result round chosen from bonusLevel and the sign of levelAmount. Result rounds then count the
 * total win up on a popup that the player can skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentSystem;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using MinigameEngine.Core.Messaging;
using Slots.Common.Machines;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame153
{
	public class MiniGame153 : MiniGamePluginV3<BonusLevelResponse, Slot153Config>
	{
		/// <summary>
		/// Wheel indexes appear in message keys such as Wheel1SectorsStates, in the wheel_N scene
		/// ids used by WheelHelper, and in the startBtnN button ids.
		/// </summary>
		private const int FirstWheelResultIndex = 1;

		private const int SecondWheelResultIndex = 2;

		/// <summary>
		/// Round indexes of the result screens, where round 0 is the wheel round; OnRoundLoaded
		/// treats any round at or above the first of these as a result popup.
		/// </summary>
		private const int MultiplierWinRoundIndex = 1;

		private const int FreeSpinsWinRoundIndex = 2;

		private const int JackpotWinRoundIndex = 3;

		private SceneObject _firstRoundHolder;

		private GameComponent _wheelTickSound;

		/// <summary>
		/// Holds wheel descriptions in play order; each wheel message removes one, so Count shows
		/// OnWheelStopped whether another wheel is still to come.
		/// </summary>
		private readonly Queue<WheelInfo> _wheels = new Queue<WheelInfo>();

		private readonly WheelHelper<BonusLevelResponse> _wheelHelper = new WheelHelper<BonusLevelResponse>();

		private ActionActivator _actionActivator;

		/// <summary>
		/// Assigned only on the finishing branch of OnWheelStopped and used as the end value of the
		/// popup's win counter.
		/// </summary>
		private double _totalWin;

		public MiniGame153(IGameService gameService, MinigameStartParams startParams, int subGameId,
			Slots.Common.SlotsGame game) : base(1, subGameId, gameService, startParams, game)
		{
			// Every wheel stop reported by WheelHelper is routed through OnWheelStopped, including
			// stops of wheels built during restore.
			_wheelHelper.WheelStopped += OnWheelStopped;
		}

		public override void CreateLoadingScreen()
		{
			// Enqueue order matters: InitializeStartMessage reads icons in queue order, so wheel 1
			// takes the first Wheel1SectorsCount icons and wheel 2 the ones after them.
			_wheels.Enqueue(new WheelInfo
			{
				Index = FirstWheelResultIndex,
				SectorsCount = CustomConfig.Wheel1SectorsCount,
				StartDuration = CustomConfig.Wheel1StartDuration,
				StopDuration = CustomConfig.Wheel1StopDuration,
				RotationDuration = CustomConfig.Wheel1RotationDuration,
				RotationFrequency = CustomConfig.Wheel1RotationFrequency,
				StateGetter = FirstWheelStateGetter,
				SectorChanged = FirstWheelSectorChanged
			});

			_wheels.Enqueue(new WheelInfo
			{
				Index = SecondWheelResultIndex,
				SectorsCount = CustomConfig.Wheel2SectorsCount,
				StartDuration = CustomConfig.Wheel2StartDuration,
				StopDuration = CustomConfig.Wheel2StopDuration,
				RotationDuration = CustomConfig.Wheel2RotationDuration,
				RotationFrequency = CustomConfig.Wheel2RotationFrequency,
				StateGetter = SecondWheelStateGetter,
				SectorChanged = SecondWheelSectorChanged
			});

			// Created here and stopped in Stop, so Stop relies on CreateLoadingScreen having run
			// first.
			_actionActivator = new ActionActivator(SlotsGame.FramePulse);
		}
		
		protected override KeyValuePair<string, ContentNode>? CreateIPadFooterBorder(IContentProvider contentProvider)
		{
			return null;
		}

		/// <summary>
		/// Recursively climbs parents until it reaches a component with no parent and returns that
		/// root, or the argument itself when it has none.
		/// </summary>
		private GameComponent GetTopObject(GameComponent scene)
		{
			GameComponent parent = scene.GetParent();
			if (parent != null)
			{
				return GetTopObject(parent);
			}
			return scene;
		}

		public override void Initialize()
		{
			// The current round's scene is moved under bonus_holder, and both are placed at the
			// origin, so the round renders inside the host scene.
			_firstRoundHolder = Scene.GetParent().FindById<SceneObject>("bonus_holder");
			var firstRound = MiniGameEngine.CurrentRound.Scene;

			_firstRoundHolder.TransformModel.Position = Vector2D.Zero;
			firstRound.GetTransformModel().Position = Vector2D.Zero;

			firstRound.GetParent().RemoveChild(firstRound);
			_firstRoundHolder.AddChild(firstRound);

			_wheelTickSound = firstRound.FindById<GameComponent>("wheel_spin_sound");
			var bottomPanel = GetTopObject(Scene).FindById<GameComponent>("footer_bounds");
			var topPanel = firstRound.FindById<GameComponent>("bonus_wheel_anim");
			// Only the vertical world-space gap between the footer and the wheel animation is
			// added to the animation's local position; X is left as is. For example, footer at Y
			// 700 and animation at Y 500 give diff.Y 200, so the animation moves 200 down in local
			// units.
			var wheelTransforms = new Vector2D[] { bottomPanel.CalculateTransformModel().WorldTransform.Position, topPanel.CalculateTransformModel().WorldTransform.Position };
			var diff = wheelTransforms[0] - wheelTransforms[1];
			var animPos = topPanel.GetTransformModel().Position;
			animPos.Y += diff.Y;
			topPanel.GetTransformModel().Position = animPos;
		}

		public override void Start()
		{
			base.Start();

			EventAggregator.SendMessage<Slot153Events.BonusStart>();
		}

		public override void Stop()
		{
			base.Stop();

			EventAggregator.SendMessage<Slot153Events.BonusEnd>();

			// The null check covers Stop being called when Initialize never found the holder;
			// disposing its children frees the round scene moved there.
			_firstRoundHolder?.RemoveAllChildren(ComponentRemoveMode.DisposeRemove);

			_actionActivator.Stop();
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
		{
			base.InitializeStartMessage(initMessage, response);
			// One queue feeds both wheels in turn; with sector counts 8 and 3, icons 0–7 label
			// wheel 1 and icons 8–10 label wheel 2. Any extra icons are ignored, and too few make
			// Dequeue throw InvalidOperationException.
			var iconIndex = new Queue<long>(response.icons);

			foreach (var wheel in _wheels)
			{
				var sectorsStates = new List<string>();

				for (int i = 0; i < wheel.SectorsCount; i++)
				{
					var icon = iconIndex.Dequeue();
					sectorsStates.Add(wheel.StateGetter(icon));
				}

				// The index list 0..SectorsCount-1 lines up one-to-one with sectorsStates.
				initMessage.SetValue("Wheel" + wheel.Index + "SectorsIndexes", Enumerable.Range(0, wheel.SectorsCount).ToList());
				initMessage.SetValue("Wheel" + wheel.Index + "SectorsStates", sectorsStates);
			}

			// With an empty prize list, FirstOrDefault yields 0. The start message allows exactly
			// one pick.
			initMessage.SetValue("WinOnReels", response.bonusGamePrizes.FirstOrDefault().ToShortenedString());
			initMessage.Picks = 1;
		}

		/// <summary>
		/// Restore rebuilds the start message, takes the saved choice (0 when none is stored) and
		/// queues a wheel-show message followed by the replayed wheel result. It returns a round
		/// with no picks left so the player cannot spin again.
		/// </summary>
		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
		{
			var r = new RoundMessage();
			InitializeStartMessage(r, restore);
			var values = restore.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
			restore.userSelection = values.FirstOrDefault();
			RestoreMessages.Add(new RoundMessage(MessageResult.ShowBonusGameWheel) { Result = MessageResult.HideHelp });
			RestoreMessages.AddRange(ConvertResponseToMessage(restore, restore.userSelection));
			r.Picks = 0;
			r.SelectionArgs = GetSelectionArgs(0);
			return new NextRoundMessage(0, r);
		}

		/// <summary>
		/// Because this is an iterator, the wheel dequeue and the BonusFinish event happen only
		/// when the caller enumerates the sequence, not when the method is called.
		/// </summary>
		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
		{
			var roundMessage = new RoundMessage();
			// Each enumeration removes one wheel, so a third one throws on the empty queue.
			var wheel = GetNextWheel(response);
			roundMessage.DynamicActions.Add("StartWheel", _wheelHelper.GetStartWheelAnimation(wheel, response, MiniGameEngine));
			roundMessage.DynamicActions.Add("StopWheel", _wheelHelper.GetStopWheelAnimation(wheel, response.userSelection));

			if (BonusGameState == BonusState.BonusGameInProgress)
			{
				EventAggregator.SendMessage<Slot153Events.BonusFinish>();
			}
			yield return roundMessage;
		}

		/// <summary>
		/// Maps first-wheel icons to states: negative gives "fs", 0 gives "jackpot", and a positive
		/// n gives "x" plus n, e.g. 3 gives "x3".
		/// </summary>
		protected virtual string FirstWheelStateGetter(long icon)
		{ 
			if (icon < 0) return "fs";

			if (icon == 0) return "jackpot";

			return "x" + icon;
		}

		private string SecondWheelStateGetter(long icon)
		{ 
			return GetJackpotState(icon);
		}

		private void FirstWheelSectorChanged(int sector)
		{
			_wheelTickSound.PostStateMachineEvent("default");
			_wheelTickSound.PostStateMachineEvent("spin_1");
		}

		private void SecondWheelSectorChanged(int sector)
		{
			_wheelTickSound.PostStateMachineEvent("default");
			_wheelTickSound.PostStateMachineEvent("spin_2");
		}

		/// <summary>
		/// 0, 1 and 2 map to minor, major and grand; any other id falls back to minor. The long
		/// cast in callers truncates a fractional levelAmount first.
		/// </summary>
		private string GetJackpotState(long jackpotId)
		{
			switch (jackpotId)
			{
				case 0:
					return "minor";
				case 1:
					return "major";
				case 2:
					return "grand";
			}

			return "minor";
		}

		private WheelInfo GetNextWheel(BonusLevelResponse response)
		{
			return _wheels.Dequeue();
		}

		/// <summary>
		/// Builds the stopped wheel's win message; wheel 1 stopping on selection 4 gives WinItem
		/// "wheel_1.item_4_win".
		/// </summary>
		private void OnWheelStopped(WheelInfo wheel, BonusLevelResponse response)
		{
			var wheelMessage = new RoundMessage();

			wheelMessage.SetValue("WinItem", string.Format("wheel_{0}.item_{1}_win", wheel.Index, response.userSelection));

			// At bonus level 1, a positive levelAmount counts as a multiplier: it plays win_0 and
			// also shows the total win on the box effect. Zero or negative plays win_1, and every
			// other level plays win_2.
			if (response.bonusLevel == 1)
			{
				var isMultiplierReceived = IsMultiplierReceived(response);

				wheelMessage.SetValue("WinSoundState", isMultiplierReceived ? "win_0" : "win_1");

				if (isMultiplierReceived)
				{
					var potMsg = new RoundMessage(MessageResult.ShowBoxButtonEffect);
					potMsg.SetValue("TotalWin", response.totalWin.ToShortenedString());

					MiniGameEngine.ProceedMessage(potMsg);
				}
			}
			else
			{
				wheelMessage.SetValue("WinSoundState", "win_2");
			}

			// The finishing branch runs when the game is already in progress or no wheel remains
			// in the queue. It stores the total, leaves the next-button action empty, and jumps to
			// the result round.
			if (BonusGameState == BonusState.BonusGameInProgress || _wheels.Count == 0)
			{
				_totalWin = response.totalWin;

				wheelMessage.DynamicActions.Add("NextButtonClick", new EmptyIntervalAction());

				MiniGameEngine.ProceedMessage(wheelMessage);
				MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.EnableDisableMaxBtn));

				var finishMsg = GetFinishMessage(response, GetFormula(response));
				var nextRoundMessage = new NextRoundMessage(GetFinalRoundIndex(response), finishMsg);

				MiniGameEngine.ProceedMessage(nextRoundMessage);

				// Only bonus level 2 announces a jackpot win, named from levelAmount.
				if (response.bonusLevel == 2)
				{
					EventAggregator.SendMessage(new Slot153Events.BonusJackpotWin(GetJackpotState((long)response.levelAmount)));
				}
			}
			else
			{
				// Otherwise the next-button action clicks the start button numbered after the
				// wheel that just stopped, e.g. startBtn1 after wheel 1.
				var nextButton = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("startBtn" + wheel.Index);
				wheelMessage.DynamicActions.Add("NextButtonClick", new FuncIntervalAction(() => nextButton.DoClick()));
				MiniGameEngine.ProceedMessage(wheelMessage);
				MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.DisableMultiplierButtons));
				MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.StopButtonsAnimation));
			}
		}

		/// <summary>
		/// Bonus level 1 with a negative levelAmount goes to round 2 (free spins), and level 1 with
		/// zero or a positive amount goes to round 1. Any other level goes to round 3.
		/// </summary>
		private int GetFinalRoundIndex(BonusLevelResponse response)
		{
			if (response.bonusLevel == 1)
			{
				if (!IsFreeSpinsReceived(response))
				{
					return MultiplierWinRoundIndex;
				}
				return FreeSpinsWinRoundIndex;
			}
			return JackpotWinRoundIndex;
		}

		protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			var finishRoundMessage = base.GetFinishMessage(response, formula);
			// JackpotName is set on every finish message, even when no jackpot was won, using the
			// minor fallback for unknown ids.
			finishRoundMessage.SetValue("JackpotName", GetJackpotState((long)response.levelAmount));
			return finishRoundMessage;
		}

		/// <summary>
		/// Shows the skip button and counts the total-win text from 0 up to _totalWin over the
		/// configured time, showing rounded values. Clicking skip hides the button and ends the
		/// activator's action. When counting finishes, the button hides and the exact total is
		/// written.
		/// </summary>
		private void StartFinalPopupAnimation()
		{
			var skipButton = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("skip_button");
			var totalWinTxt = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("totalwin");

			EnableSkip(skipButton, true);

			skipButton.SubscribeOnClicked(() =>
			{
				EnableSkip(skipButton, false);
				_actionActivator.End();
			});

			var winCountingAction = new InterpolateIntervalAction<double>().WithParameters((float)CustomConfig.BonusGameWinCountingTime, 0, _totalWin, MathHelper.LinearInterpolation);
			winCountingAction.ValueChange += x => totalWinTxt.GetFormattedTextLine().Text = Math.Round(x).ToCommaSeparatedString();
			winCountingAction.Done += () =>
			{
				EnableSkip(skipButton, false);
				totalWinTxt.GetFormattedTextLine().Text = _totalWin.ToCommaSeparatedString();
			};

			_actionActivator.Action = winCountingAction;
			_actionActivator.Start();
		}

		private void EnableSkip(GameComponent skipButton, bool e)
		{
			skipButton.Hidden = !e;
			skipButton.SetIsTouchable(e);
		}

		/// <summary>
		/// A levelAmount of 0 counts as neither a multiplier nor free spins.
		/// </summary>
		private bool IsMultiplierReceived(BonusLevelResponse response)
		{
			return response.levelAmount > 0;
		}

		private bool IsFreeSpinsReceived(BonusLevelResponse response)
		{
			return response.levelAmount < 0;
		}

		/// <summary>
		/// At level 1 the formula is base X multiplier = total, e.g. total 500 with levelAmount 5
		/// gives "100 X 5 = 500". Without a multiplier the divisor is 1, giving "500 X 1 = 500".
		/// Other levels show prize + rest = total, e.g. prize 200 and total 1200 give "200 + 1000 =
		/// 1200" before number formatting.
		/// </summary>
		private string GetFormula(BonusLevelResponse response)
		{
			double levelAmount;
			if (response.bonusLevel == 1)
			{
				levelAmount = IsMultiplierReceived(response) ? response.levelAmount : 1;
				return GetFormula("X", response.totalWin / levelAmount, levelAmount, response.totalWin);
			}

			var bonusWin = response.bonusGamePrizes.FirstOrDefault();
			return GetFormula("+", bonusWin, response.totalWin - bonusWin, response.totalWin);
		}

		private string GetFormula(string sign, double val1, double val2, double val3)
		{
			// The sign is spliced into the format string, so it must not contain braces.
			return string.Format("{0} " + sign + " {1} = {2}",
				StringFormater.StringSeparatedByCommaFromNumber(val1),
				StringFormater.StringSeparatedByCommaFromNumber(val2),
				StringFormater.StringSeparatedByCommaFromNumber(val3));
		}

		protected override void OnRoundLoaded(object sender, EventArgs e)
		{
			base.OnRoundLoaded(sender, e);
			// Every round after the wheel round is centred by its popup_bounds and gets the
			// counting animation.
			if (MiniGameEngine.CurrentRoundIndex >= MultiplierWinRoundIndex)
			{
				SlotsGame.DeviceScreen.CenterByBounds(SlotsGame.ScreenManager.Projection, MiniGameEngine.CurrentRound.Scene, "popup_bounds");
				StartFinalPopupAnimation();
			}
		}
	}
}
