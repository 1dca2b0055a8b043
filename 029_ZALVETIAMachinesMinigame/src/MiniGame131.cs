/*
 * Adds an idle animation and a back-button hook to the MiniGame114 pick game, and ends the bonus
 * with a reveal of all icons and a finish popup chosen from the progress steps. OnRoundReady sets
 * up a continuous timer that ticks every IdleAnimationInterval; after a random wait of 1 to
 * MaxIdleDelay ticks, the timer plays an idle message. A selection stops the timer, and a response
 * that does not complete the bonus restarts it with a zeroed count; Stop, restore and Dispose also
 * stop the timer.
 */
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using SlotsGame = Slots.Common.SlotsGame;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Minigame
{
	// ReSharper disable once UnusedMember.Global
	// ReSharper disable once InconsistentNaming
	public class MiniGame131 : MiniGame114.MiniGame114
	{
		#region Constants

		private const int MaxIdleDelay = 3;
		private const int IdleAnimationInterval = 1200;
		private const int MaxStepValue = 3;

		#endregion

		#region Fields

		private ButtonNode _backToGameButton;
		private GameTimer _idleTimer;
		private int _idleIterationsCount;
		private int _idleStepsCounter;

		#endregion

		#region Constructors

		// ReSharper disable once InconsistentNaming
		public MiniGame131(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
			: base(gameService, startParams, game, 131)
		{
		}

		#endregion

		#region Private

		private void ResetIdleCounter()
		{
			_idleStepsCounter = 0;
			_idleTimer.Start();
		}

		private void RunIdleAnimation()
		{
			if (IsDisposed)
				return;
			_idleStepsCounter++;
			// _idleIterationsCount starts at 0, so the first tick plays an idle message at once;
			// after that, each wait is drawn again.
			if (_idleStepsCounter >= _idleIterationsCount)
			{
				ProceedIdleMessage();
				_idleIterationsCount = GetNextIdleAnimationStep();
				_idleStepsCounter = 0;
			}
		}

		private int GetNextIdleAnimationStep()
		{
			return _random.Next(MaxIdleDelay) + 1;
		}

		#endregion

		#region Public

		public override void Stop()
		{
			_idleTimer?.Stop();
			base.Stop();
		}

		#endregion

		#region Protected

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
		{
			// The button field also serves as a run-once flag, so later rounds do not create a
			// second timer or subscribe twice.
			if (_backToGameButton != null) return;
			_idleTimer = new GameTimer(IdleAnimationInterval, MiniGameEngine.CurrentRound.Scene.Game.FramePulse,
			                           GameTimer.TimerMode.Continuous);
			_idleTimer.Elapsed += RunIdleAnimation;
			_idleTimer.Start();
			_backToGameButton = MiniGameEngine.CurrentRound.Scene.BfSearch<ButtonNode>("x_button");
			_backToGameButton.Clicked += OnBackToGameClicked;
		}

		private void OnBackToGameClicked()
		{
			MiniGameEngine.CurrentRound.Scene.BfSearch<ControlNode>("pick_a_mahal").PostStateMachineEventAsync("delay");
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			// There is no null check here, so OnRoundReady must have created the timer before any
			// selection arrives.
			_idleTimer.Stop();
			base.OnUserSelection(sender, e);
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
		{
			_idleTimer?.Stop();
			return base.CreateRestoreMessages(restore);
		}

		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response,
		                                                                      int localSelection)
		{
			// The picked value is removed from the not-selected set before the round message is
			// built.
			_notSelectedValues.Remove(localSelection);
			var message = GetMessage(response, localSelection, MessageResult.Value4);
			yield return new RoundMessage(MessageResult.Value2);
			yield return message;
			var steps = _progress.GetSteps();
			if (BonusGameState == BonusState.Complete)
			{
				yield return new RoundMessage(MessageResult.Value8)
				             {
					             AllValues = response.icons.Select(WinResult.Parse).Select(x => (object)x.Id),
					             OtherValues = steps.Select(x => x < MaxStepValue ? "default" : "show")
				             };
				yield return new NextRoundMessage(
					GetFinishPopupId(steps.FindIndex(val => val == MaxStepValue)),
					GetFinishMessage(response));
			}
			else
				ResetIdleCounter();
		}

		public override void Dispose()
		{
			if (_idleTimer != null)
			{
				// The handler is detached before base disposal; RunIdleAnimation also returns
				// early once IsDisposed is set.
				_idleTimer.Elapsed -= RunIdleAnimation;
				_idleTimer.Stop();
			}
			base.Dispose();
		}

		#endregion
	}
}
