/*
 * Runs a pick-based bonus round whose player gets a budget of picks and reveals tiles that pay
 * coins or grant more picks. The first answer goes through Intro, which reads the starting pick
 * count from the chosen icon. Pressing the start button switches the handler to Stage, and so does
 * restoring a session. Stage spends one pick per reveal and adds any picks won. _picksCount and
 * _selectedIndexes are shared across these steps, so the finish step can dim only the tiles never
 * revealed.
 */
using static MinigameEngine.Infrastructure.Messaging.MessageResult;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
namespace ZALVETIA.Machines.Minigame
{
	using MinigameEngine.Infrastructure.Messaging;
	using ReelsEngine.V2ToV3Migration;
	using MinigameEngine.Core.Messaging;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Evtero.Scene.V3.Widgets;
	using Slots.Common;
	using Slots.Common.API.Model.Machine;
	using Slots.Common.Machines;
	using Slots.Common.Plugin;
	using Evtero.Scene.V2;
	using Evtero.Actions;

	public class MiniGame91 : MiniGamePluginV3.MiniGamePluginV3
	{
		private const int MaxPicksCount = 16;
		/// <summary>
		/// Chosen per phase: Intro first, then Stage once the start button is pressed or a session
		/// is restored.
		/// </summary>
		private Func<BonusLevelResponse, IEnumerable<IMessageCore>> _converterDelegate;
		private ButtonNode _startGameBtn;
		private int _picksCount;
		/// <summary>
		/// Every revealed tile index, from restore and live picks, so FinishMessage can leave them
		/// out.
		/// </summary>
		private readonly List<int> _selectedIndexes = new List<int>();

		public MiniGame91(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
			: base(1, 91, gameService, startParams, game)
		{
			_converterDelegate = Intro;
		}

		public override void Start()
		{
			base.Start();
			EventAggregator.SendMessageAsync(new TopPanelVisible(false));
		}

		public override void Stop()
		{
			base.Stop();
			EventAggregator.SendMessageAsync(new TopPanelVisible(true));
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			// The start button only exists in round 0, so it is looked up and hooked only while
			// that round is current.
			if (MiniGameEngine.CurrentRoundIndex == 0)
			{
				_startGameBtn = MiniGameEngine.CurrentRound.Scene.BfSearch<ButtonNode>("start");
				_startGameBtn.Clicked += OnStartGameBtnClicked;
			}

			base.OnUserSelection(sender, e);
		}

		private void OnStartGameBtnClicked()
		{
			// Unsubscribing first means the level-start message is sent only once per
			// subscription.
			_startGameBtn.Clicked -= OnStartGameBtnClicked;
			IRoundMessage message = new RoundMessage(RestoreRound);
			message.Result = MessageResult.StartGameLevel;
			message.TotalWin = 0L;
			message.SetValue("UserPicks", _picksCount);
			// The level starts with the full board of 16 tiles available.
			message.Picks = MaxPicksCount;
			MiniGameEngine.ProceedMessage(new NextRoundMessage(1, message));
			_converterDelegate = Stage;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			int numberOfRoom = bonusMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM");
			List<int> fails = bonusMessage.GetAdditionalValueList<int>("FAILS");
			// NUMBER_OF_ROOM indexes FAILS to give the pick budget the saved session started with.
			_picksCount = fails[numberOfRoom];


			List<int> resolt = bonusMessage.icons?.Select(x => (int) x).ToList();
			List<int> values = bonusMessage.values;
			
			_converterDelegate = Stage;

			if (resolt != null && values != null)
			{
				RoundMessage restoreResult = new RoundMessage(RestoreRound);
				restoreResult.Result = MessageResult.ResultDefiner;

				string[] picksTypeArr = new string[values.Count];
				int[] picksValueArr = new int[values.Count];

				// Replays the saved picks: each costs one pick, and a negative value grants that
				// many picks back. For example, a budget of 5 with values [-2, 30] gives 5-1+2-1 =
				// 5 picks left.
				for (int i = 0; i < values.Count; i++)
				{
					_picksCount--;
					picksTypeArr[i] = values[i] < 0 ? "win_picks" : "win_coins";

					if (values[i] < 0)
					{
						picksValueArr[i] = values[i] * -1;
						_picksCount += picksValueArr[i];
					}
					else
						picksValueArr[i] = values[i];
				}

				restoreResult.AllValues = picksValueArr.Cast<object>();
				restoreResult.SelectionArgs = new SelectionEventArgs(resolt, -1);
				// Recording the restored indexes keeps them out of the dimmed tiles at finish.
				_selectedIndexes.AddRange(resolt);
				restoreResult.States = picksTypeArr;
				RestoreMessages.Add(restoreResult);
			}

			RoundMessage restoreRoundMessage = new RoundMessage(RestoreRound);
			restoreRoundMessage.Result = MessageResult.FinishGameLevel;
			restoreRoundMessage.TotalWin = (int) bonusMessage.amount;
			restoreRoundMessage.SetValue("UserPicks", _picksCount);
			// Tiles still on the board are the full 16 minus those already revealed, or all 16
			// when values is null.
			restoreRoundMessage.Picks = MaxPicksCount - (values?.Count ?? 0);
			restoreRoundMessage.SelectionArgs = new SelectionEventArgs(0, - 1) { RestoreDefaults = true };

			return new NextRoundMessage(1, restoreRoundMessage);
		}

		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
		{
			return _converterDelegate(response);
		}

		private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
		{
			// In the intro the icon under the player's selection is the pick budget, not a prize.
			_picksCount = (int) response.icons[response.userSelection];
			IRoundMessage message = new RoundMessage(RestoreRound);
			message.Result = MessageResult.WinMinigame;
			message.AllValues = response.icons.Cast<object>();
			message.SelectionArgs = GetSelectionArgs(response.userSelection);
			yield return message;
		}

		private IEnumerable<IMessageCore> Stage(BonusLevelResponse response)
		{
			_picksCount--;

			double totalWin = response.amount;
			double winAmount = response.levelAmount;

			RoundMessage message = new RoundMessage(RestoreRound);
			message.SetValue("UserPicks", _picksCount);	


			message.SelectionArgs = GetSelectionArgs(response.userSelection);
			_selectedIndexes.Add(response.userSelection);

			// A positive level amount is a coin win. Zero or negative goes to the else branch,
			// where the absolute value is extra picks; zero adds none.
			if (winAmount > 0)
			{
				message.Result = MessageResult.WinMinigame;
				message.SetValue("WinAmount", winAmount);
				message.SetValue("TotalWinAmount", totalWin);
			}
			else
			{
				// The cast happens before the negation, so a level amount of -2 gives value 2.
				// With 3 picks before this reveal, the count becomes 3-1+2 = 4.
				int value = (int)winAmount * -1;
				_picksCount += value;
				message.Result = MessageResult.Lose;
				message.SetValue("WinAmount", value);
				// For pick wins the running total shown is the remaining pick count, not coins.
				message.SetValue("TotalWinAmount", _picksCount);
			}

			yield return message;

			// When the bonus is finished, pending messages are dropped so the dim, reset and
			// finish messages follow straight after the last reveal.
			if (BonusGameState == BonusState.Finished)
			{
				StopMessagesQueue(true);				
				ClearMessagesQuery();
				yield return FinishMessage(response);
                RoundMessage resetFsmMessage = new RoundMessage(RestoreRound) { Result = MessageResult.ResetFSM };
                yield return resetFsmMessage;
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, response.totalbet)));
			}
		}

		private IMessageCore FinishMessage(BonusLevelResponse response)
		{
			IRoundMessage message = new RoundMessage(RestoreRound);
			message.Result = MessageResult.DimRound;
			message.SelectionArgs = GetSelectionArgs(response.userSelection);

			// Arrays hold one slot per unrevealed tile. The loop fills them in board order, using
			// index as the write position.
			string[] states = new string[response.icons.Count - _selectedIndexes.Count];
			int[] values = new int[response.icons.Count - _selectedIndexes.Count];
			int index = 0;

			for (int i = 0; i < response.icons.Count; i++)
			{
				if (!_selectedIndexes.Contains(i))
				{
					// Negative icons are pick tiles and are shown as positive counts; all others
					// are coin tiles.
					if (response.icons[i] < 0)
					{
						values[index] = (int) response.icons[i] *-1;
						states[index] = "dim_picks";
					}
					else
					{
						values[index] = (int) response.icons[i];
						states[index] = "dim_coins";

					}

					index++;
				}
			}

			message.States = states;
			message.AllValues = values.Cast<object>();
			
			return message;
		}
	}
}
