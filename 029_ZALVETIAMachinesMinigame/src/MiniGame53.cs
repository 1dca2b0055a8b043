/*
 * Runs a two-round pick minigame on the plugin base class. In round one, server responses become
 * pick messages: a zero value grants three extra picks, and a guilty index removes that card from
 * the remaining suspects. In round two the player chooses among the suspects that are left.
 * _cardsPeople links the two rounds: it starts as card ids 0–4, shrinks during round one, and
 * translates the round-two selection between card ids and list positions. When the pick count
 * reaches zero, the engine stops, all values are revealed, and play moves on to round two, or, in
 * the ExtraPicked state, ends on the remaining card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
	public class MiniGame53 : MiniGamePluginV3.MiniGamePluginV3
	{
		private const int CountPeople = 5;
		private const int DefaultGuiltyIndex = -1;
		private const int Diamondicks = 3;
		private const string DiamondPicksConstant = "+3 picks";

		/// <summary>
		/// Picks left in round one, seeded from failsCount at start or on restore;
		/// GetFirstRoundMessages decrements it once per pick and raises it on extra picks.
		/// </summary>
		private int _countedPicks;


		/// <summary>
		/// Holds boxed card ids 0–4 from the constructor; round one removes guilty ids by value, so
		/// list positions and ids drift apart as cards go.
		/// </summary>
		private readonly List<object> _cardsPeople = new List<object>();



		public MiniGame53(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game) : base(MachineType.MiniGame, 53, gameService, startParams, game)
		{
			for (var i = 0; i < CountPeople; i++)
			{
				_cardsPeople.Add(i);
			}
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			if (bonusMessage == null) return;
			initMessage.Picks = 15;
			_countedPicks = bonusMessage.failsCount;
		}

		protected override void OnRoundLoaded(object sender, EventArgs e)
		{
			base.OnRoundLoaded(sender, e);

			// Only round one shows the start message on load; round two starts from the
			// NextRoundMessage built when picks run out.
			if (MiniGameEngine.CurrentRoundIndex == 1)
			{
				MiniGameEngine.ProceedMessage(GetStartMessage(), false);
			}
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var restoreKeys = bonusMessage.GetAdditionalValueList<int>("RESTORE_KEYPOSITION");
			var restoreAdditional = bonusMessage.GetAdditionalValueList<int>("ADDITIONAL_ITEMS");
			var restoredUserValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
			var restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			// When there is one value per restored pick, the values are in pick order; otherwise
			// restoredUserValues is indexed by each picked icon position.
			var r1 = restoreIcons.Count == restoredUserValues.Count;
			var totalPicks = 0;
			var currentValues = r1 ? restoredUserValues : restoreIcons.Select(x => restoredUserValues[x]);

			// Winds the counter back to before the replayed picks: failsCount 10 with two picks,
			// one of them zero, gives 10 + 2 - 3 = 9, and replaying them (9→8, then 8-1+3=10)
			// lands back on failsCount.
			_countedPicks = bonusMessage.failsCount + restoreIcons.Count - Diamondicks * currentValues.Count(x => x == 0);
			
			var finishMessage = new RoundMessage(MessageResult.FirstRound)
			{
				TotalWin = 0,
				Picks = _countedPicks
			};

			RestoreMessages.Add(GetStartMessage());
			for (var i = 0; i < restoreIcons.Count; i++)
			{
				var index = restoreIcons[i];
				var value = r1 ? restoredUserValues[i] : restoredUserValues[index];
				totalPicks += value;
				int guiltyIndex = -1;
				if (restoreKeys != null && restoreKeys.Contains(index))
				{
					var restoredIndex = restoreKeys.IndexOf(index);
					guiltyIndex = restoreAdditional[restoredIndex];
				}

				// Computed from the counter before the iterator runs; on a zero value this becomes
				// the count GetFirstRoundMessages stores back into _countedPicks.
				var picks = _countedPicks - 1;
				if (value == 0)
				{
					picks += Diamondicks;
				}
				// The iterator body, including its decrement and card removal, runs during this
				// foreach, so each replayed pick updates state before the next one is computed.
				foreach (var message in GetFirstRoundMessages(totalPicks, value, index, picks, guiltyIndex, restoredUserValues, restoreIcons.Select(x => (long)x).ToList(), 1))
				{
					RestoreMessages.Add(message);
				}
			}
			return new NextRoundMessage(1, finishMessage);
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			if (MiniGameEngine.CurrentRoundIndex == 2)
			{
				// Converts the clicked card id into its position in the remaining list and passes
				// that as the local selection; GetSecondRoundMessages maps it back through
				// _cardsPeople.
				var temp = _cardsPeople.IndexOf(e.Index);
				var newArgs = new SelectionEventArgs(e.Index, temp)
				{
					SendType = SendType.Local
				};
				// Round one's end stopped its picks; the suspect's pick goes to the server.
				StopMessagesQueue(false);
				base.OnUserSelection(sender, newArgs);
			}
			else
			{
				base.OnUserSelection(sender, e);
			}
		}

		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
		{
			// amount is passed on as the running total and levelAmount as the value of the chosen
			// cell; failsCount becomes the picks left.
			var totalPicks = (int)response.amount;
			var totalWin = (int)response.levelAmount;

			if (MiniGameEngine.CurrentRoundIndex == 1)
			{
				// Only the first additional icon is read, as the guilty card id; without one, the
				// pick is not treated as a guilty reveal.
				var guiltyIndex = response.additionalIcons != null ? response.additionalIcons[0] : DefaultGuiltyIndex;
				foreach (var message in GetFirstRoundMessages(totalPicks, totalWin, response.userSelection, response.failsCount, guiltyIndex, response.values, response.icons, (int)response.multiplayer))
				{
					yield return message;
				}
			}
			else
			{
				foreach (var message in GetSecondRoundMessages(totalPicks, (int)response.multiplayer,response.values, response.userSelection))
				{
					yield return message;
				}
			}

			// In the ExtraPicked state the queued messages are dropped and the game jumps to round
			// 3 with the finish message.
			if (BonusGameState == BonusState.ExtraPicked)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				var finishMessage = GetFinishMessage(response);
				yield return new NextRoundMessage(3,finishMessage);
			}
		}

		protected override IRoundMessage GetFinishMessage(Slots.Common.API.Model.Machine.BonusLevelResponse response, string formula = null)
		{
			var finishMessage = base.GetFinishMessage(response,formula);
			// A multiplier of 1 means a loss in both the finish message and the round-two select
			// message.
			finishMessage.SetValue("WinType",response.multiplayer == 1 ? "lose" : "win");
			return finishMessage;
		}

		private IRoundMessage GetStartMessage()
		{
			var startMessage = new RoundMessage(MessageResult.ShowRound);
			startMessage.SetValue("ButtonsState", BonusGameState == BonusState.Free);
			return startMessage;
		}

		private IEnumerable<IRoundMessage> GetSecondRoundMessages(int totalWin, int multiplayer,IEnumerable<int> values, int selection)
		{
			var isWin = multiplayer != 1;
			// selection is a position in the remaining list, so it is looked up to recover the
			// card id shown to the player.
			var selectMessage = GetRoundMessage(totalWin,0, multiplayer, (int) _cardsPeople[selection]);
			selectMessage.SetValue("State", isWin ? "win" : "lose");
			yield return selectMessage;

			if (isWin)
			{
				var winMessage = new RoundMessage(MessageResult.ChangeWin){TotalWin = totalWin};
				yield return winMessage;
			}

			// Dims every card: value 1 shows as lose_dim and any other value as win_dim.
			var moveUpMessage = new RoundMessage(MessageResult.Reset)
			{
				States = values.Select(t => t == 1 ? "lose_dim" : "win_dim").ToList(),
				AllValues = _cardsPeople
			};
			yield return moveUpMessage;
			
		}

		private IEnumerable<IMessageCore> GetFirstRoundMessages(int totalWin,int selectedValue, int selection,int picks,int guiltyIndex, List<int> values, List<long> icons,int multiplier = 1)
		{
			// After an extra pick the total includes the multiplier, so it is divided back out:
			// 300 with multiplier 3 shows 100.
			var win = BonusGameState == BonusState.ExtraPicked ? totalWin/multiplier : totalWin;
			_countedPicks--;
			var roundMessage = GetRoundMessage((long) win, _countedPicks, selectedValue, selection);
			if (selectedValue == 0)
			{
				roundMessage.Result = MessageResult.ExtraPick;
				roundMessage.SetValue("SelectedValue",DiamondPicksConstant);
				roundMessage.SetValue("prevCountPicks", _countedPicks);
				// A zero-value pick replaces the decremented count with the caller's picks, which
				// already includes the three added picks.
				roundMessage.Picks = picks;
				_countedPicks = picks;
			}
			else if(guiltyIndex >= 0)
			{
				roundMessage.Result = MessageResult.ChangeWin;
				roundMessage.SetValue("cardIndex", guiltyIndex);
				// Removes by value, so the same id is matched no matter where it sits in the list.
				_cardsPeople.Remove(guiltyIndex);
			}
			yield return roundMessage;

			// A picks value of 0 ends round one: the engine and queue stop, the full board is
			// revealed, and then either round two or the final guilty card follows.
			if (picks == 0)
			{
				MiniGameEngine.Stop();
				StopMessagesQueue(true);
				ClearMessagesQuery();
				yield return CreateMoveUpCardsMessage(values, icons);
				if (BonusGameState != BonusState.ExtraPicked)
				{
					yield return GetMessageForCards();
				}
				else
				{
					yield return GetMessageForGuiltyCard(totalWin);
				}
			}
		}

		private IRoundMessage GetMessageForGuiltyCard(int totalWin)
		{
			var message = new RoundMessage(MessageResult.AllCatched)
			{
				TotalWin = totalWin
			};
			// Reports the first remaining card id, or null if every card has been removed.
			message.SetValue("winCardId", _cardsPeople.FirstOrDefault());
			
			return message;
		}

		private NextRoundMessage GetMessageForCards()
		{
			var finishGameMessage = new RoundMessage(MessageResult.FirstRound);

			List<object> finishIndexes = null;
			// Chooses the animation targets by how many suspects remain; a count of zero leaves
			// finishIndexes null.
			switch (_cardsPeople.Count)
			{
				case CountPeople:
					finishIndexes = new List<object> {0, 1, 2, 3, 4};
					break;
				case 4:
					finishIndexes = new List<object> {5, 6, 7, 8};
					break;
				case 3:
					finishIndexes = new List<object> {1, 2, 3};
					break;
				case 2:
					finishIndexes = new List<object> {6, 7};
					break;
				case 1:
					finishIndexes = new List<object> {2};
					break;
			}

			finishGameMessage.SetValue("startIndexes", _cardsPeople);
			finishGameMessage.SetValue("finishIndexes", finishIndexes);
			return new NextRoundMessage(2, finishGameMessage);
		}

		private IRoundMessage CreateMoveUpCardsMessage(IReadOnlyList<int> values, ICollection<long> icons)
		{
			var msg = new RoundMessage(MessageResult.Reset);
			var allValues = new List<object>();
			var states = new List<string>();
			for (var i = 0; i < values.Count; i++)
			{
				object value = values[i];
				// A zero value shows the extra-picks label in state lose_2; otherwise lose_1 marks
				// positions the player picked and lose_0 marks unpicked ones.
				if (values[i] == 0)
				{
					states.Add("lose_2");
					value = DiamondPicksConstant;
				}
				else
				{
					var state = icons.Contains(i) ? "lose_1" : "lose_0";
					states.Add(state);
				}
				allValues.Add(value);
			}
			msg.AllValues = allValues;
			msg.States = states;
			return msg;
		}
	}
}
