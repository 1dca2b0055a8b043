/*
 * Runs a bonus in which each server response moves the player along a level track up to
 * MaxStepIndex, and turns each response into round messages for the minigame engine. The start and
 * restore paths fill in the formatted prize values and the starting music and lightbulb state.
 * ConvertResponseToMessage then yields a button-text message, one add message per level climbed,
 * an optional progress message that switches music and lightbulb when an anticipation band is
 * crossed, and, once the bonus is complete, a final message and a finish message.
 */
using Evtero.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGame114;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Minigame
{
	// ReSharper disable once UnusedMember.Global
	public class MiniGame118 : MiniGamePluginV3.MiniGamePluginV3
	{
		#region Constants

		/// <summary>
		/// Shown on a button whose step amount is zero.
		/// </summary>
		private const string LoseText = "COLLECT";
		/// <summary>
		/// UP {0} is used for positive amounts, and UP {0} COLLECT is given the magnitude of a
		/// negative amount.
		/// </summary>
		private const string UpTemplate = "UP {0}";
		private const string UpAndCollectTemplate = "UP {0} COLLECT";
		private const string WinState = "win";
		private const string LoseState = "lose";
		private const string WinButtonTextKey = "WinButtonText";
		private const string LoseButtonTextKey = "LoseButtonText";
		private const string ActualLevelIndexKey = "ActualLevelIndex";
		private const string PreviousLevelIndexKey = "PreviousLevelIndex";
		private const string WinTypeKey = "WinType";
		private const string BgMusicSoundKey = "BgMusicSound";
		private const string ShowProgressActionKey = "ShowProgressAction";
		private const string LightbulbStateKey = "LightbulbState";
		private const string JackpotAmountKey = "JackpotAmount";
		/// <summary>
		/// Reaching this level counts as the maximum win: no progress message is sent for it, and
		/// the finish message is tagged win.
		/// </summary>
		private const int MaxStepIndex = 10;
		/// <summary>
		/// Anticipation bands: levels 0 to 3 map to index 0, levels 4 to 6 to index 1, and level 7
		/// and above to index 2.
		/// </summary>
		private const int MaxAnticipationLevel = 7;
		private const int AnticipationLevel = 4;
		private const int Billion = 1000000000;
		private const int Million = 1000000;
		private const int Thousand = 1000;

		#endregion

		#region Fields

		private GameComponent _lightbulb;

		#endregion

		#region Properties

		/// <summary>
		/// The lookup is cached after the first call; if it returns null, it runs again on the next
		/// access, because ?? tests the field again.
		/// </summary>
		private GameComponent Lightbulb => _lightbulb ?? (_lightbulb = Scene.FindById("top_panel"));

		#endregion

		#region Private

		private string GetBgMusicName(int index)
		{
			return $"bg_music_{index}";
		}

		private string GetLightbulbStateName(int index)
		{
			return $"speed_{index}";
		}

		#endregion

		#region Constructors

		// ReSharper disable once InconsistentNaming
		public MiniGame118(
			IGameService gameService,
			MinigameStartParams startParams,
			Slots.Common.SlotsGame game,
			int miniGameId = 118)
			: base(1, miniGameId, gameService, startParams, game)
		{
		}

		#endregion

		#region Protected

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			base.InitializeStartMessage(initMessage, bonusMessage);
			// Starts at anticipation index 0; CreateRestoreMessages overrides these values after
			// calling this method.
			initMessage.SetValue(BgMusicSoundKey, GetBgMusicName(0));
			initMessage.SetValue(LightbulbStateKey, GetLightbulbStateName(0));
			// The scale is chosen once from icons[1] times the bet and applied to every prize. For
			// example, 2,000 times 1,000,000 is 2,000,000,000, so every prize is divided by a
			// billion and gets a B suffix; Billion is tested first, so useMillion then has no
			// effect.
			var jackpotAmount = bonusMessage.icons[1] * bonusMessage.totalbet;
			var useBillion = jackpotAmount >= Billion;
			var useMillion = jackpotAmount >= Million;
			var result = new List<object>();
			// icons[0] is skipped, so icons needs at least two entries; otherwise result is empty
			// and Last throws.
			for (var index = 1; index < bonusMessage.icons.Count; index++)
			{
				var value = bonusMessage.icons[index] * bonusMessage.totalbet;
				result.Add(ToRoundedString(value, useBillion, useMillion));
			}
			initMessage.AllValues = result;
			initMessage.SetValue(JackpotAmountKey, result.Last());
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var initMessage = new RoundMessage(MessageResult.Value2);
			InitializeStartMessage(initMessage, bonusMessage);
			// Queues one add message for each level already reached, so bonusLevel 5 replays
			// levels 0 through 4.
			var actualLastLevelIndex = (int)bonusMessage.bonusLevel;
			for (var index = 0; index < actualLastLevelIndex; index++)
				RestoreMessages.Add(GetAddRoundMessage(index));
			// Music and lightbulb then jump straight to the band of the restored level, with no
			// transition action; for example, level 8 gives bg_music_2 and speed_2.
			var lastAddIndex = GetAnticipationIndex(actualLastLevelIndex);
			initMessage.SetValue(BgMusicSoundKey, GetBgMusicName(lastAddIndex));
			initMessage.SetValue(LightbulbStateKey, GetLightbulbStateName(lastAddIndex));
			return new NextRoundMessage(1, initMessage)
			       {
				       PlayStartAnimation = true
			       };
		}

		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(
			BonusLevelResponse response,
			int localSelection)
		{
			yield return GetCustomRoundMessage(response);
			var expectedLevel = (int)response.bonusLevel;
			var addSteps = (int)response.levelAmount;
			if (addSteps != 0)
			{
				// Example: bonusLevel 6 and levelAmount 3 give startLevel 3, add messages for
				// levels 3, 4 and 5, and a progress message from 3 to 6, which crosses from band 0
				// to band 1. A negative levelAmount uses its magnitude for the add messages but
				// sends no progress message.
				var startLevel = expectedLevel - Math.Abs(addSteps);
				for (var i = startLevel; i < expectedLevel; i++)
					yield return GetAddRoundMessage(i);
				if (addSteps > 0 && !IsMaxWin(expectedLevel))
					yield return GetWinRoundMessage(startLevel, expectedLevel);
			}
			// On completion, the engine queue is stopped and cleared before the final message and
			// the finish message for the last round index are yielded.
			if (BonusGameState == BonusState.Complete)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				yield return GetFinalRoundMessage(response, expectedLevel);
				var finishMessage = GetFinishMessage(response, BonusHelper.GetFinishFormula(
					                                     response.totalWin,
					                                     // ReSharper disable once PossibleLossOfFraction
					                                     response.totalbet * InitialLines));
				finishMessage.SetValue(WinTypeKey, IsMaxWin(expectedLevel) ? WinState : LoseState);
				yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
			}
		}

		#endregion

		#region Private

		private RoundMessage GetCustomRoundMessage(BonusLevelResponse response)
		{
			var message = new RoundMessage(MessageResult.Value11);
			message.SetValue(WinButtonTextKey, GetButtonText(response, true));
			message.SetValue(LoseButtonTextKey, GetButtonText(response, false));
			message.SetValue("SelectedId", response.userSelection);
			// OtherId is 1 when the selection is 0, and 0 for any other selection.
			message.SetValue("OtherId", response.userSelection == 0 ? 1 : 0);
			return message;
		}

		private IRoundMessage GetAddRoundMessage(int currentLevel)
		{
			var message = new RoundMessage(MessageResult.Value12);
			message.SetValue(ActualLevelIndexKey, currentLevel);
			// Level 0 reports itself as its own previous level instead of -1.
			message.SetValue(PreviousLevelIndexKey, currentLevel > 0 ? currentLevel - 1 : currentLevel);
			return message;
		}

		private IRoundMessage GetWinRoundMessage(int startLevel, int expectedLevel)
		{
			return new RoundMessage(MessageResult.Value4)
			       {
				       DynamicActions =
				       {
					       {
						       ShowProgressActionKey, GetDynamicAction(startLevel, expectedLevel)
					       }
				       }
			       };
		}

		private IRoundMessage GetLoseRoundMessage(BonusLevelResponse response, int expectedLevel)
		{
			var message = GetRoundMessage(
				(int)response.totalWin,
				0,
				0,
				response.userSelection);
			message.Result = MessageResult.Value5;
			// No clamping happens here; GetFinalRoundMessage passes expectedLevel - 1, so a final
			// level of 3 gives an actual index of 2 and a previous index of 1.
			message.SetValue(ActualLevelIndexKey, expectedLevel);
			message.SetValue(PreviousLevelIndexKey, expectedLevel - 1);
			return message;
		}

		private IMessageCore GetFinalRoundMessage(BonusLevelResponse response, int expectedLevel)
		{
			if (IsMaxWin(expectedLevel))
			{
				// The initializer replaces the constructor's Value2 result with Value6.
				var message = new RoundMessage(MessageResult.Value2)
				              {
					              Result = MessageResult.Value6,
					              TotalWin = (long)response.totalWin
				              };
				message.SetValue(PreviousLevelIndexKey, expectedLevel - 1);
				return message;
			}
			return GetLoseRoundMessage(response, expectedLevel - 1);
		}

		private bool IsMaxWin(int expectedLevel)
		{
			return expectedLevel == MaxStepIndex;
		}

		private string GetButtonText(BonusLevelResponse response, bool isSelectedButton)
		{
			// The selected button shows this response's step amount, and the other button shows
			// values[0]. For example, 3 gives UP 3, -2 gives UP 2 COLLECT and 0 gives COLLECT.
			var amount = isSelectedButton ? (int)response.levelAmount : response.values[0];
			if (amount == 0)
				return LoseText;
			return amount >= 0 ? string.Format(UpTemplate, amount) : string.Format(UpAndCollectTemplate, -amount);
		}

		/// <summary>
		/// When the required level is achieved,
		/// background music and flashing lightbulb
		/// effects change.
		/// </summary>
		/// <param name="level">Current level.</param>
		private int GetAnticipationIndex(int level)
		{
			// Example: level 3 gives 0, level 4 gives 1, and level 7 or 10 gives 2.
			return level >= MaxAnticipationLevel ? 2 : level >= AnticipationLevel ? 1 : 0;
		}

		private FuncAction GetDynamicAction(int startLevel, int expectedLevel)
		{
			// Both band indices are fixed when the message is built; the lambda reads them later,
			// when the action runs.
			var previousIndexName = GetAnticipationIndex(startLevel);
			var newIndexName = GetAnticipationIndex(expectedLevel);
			// When the band does not change, an empty action is returned, so the message still
			// carries a ShowProgressAction entry.
			return previousIndexName != newIndexName
				       ? new FuncAction(
					       () =>
					       {
						       Scene.FindById(GetBgMusicName(previousIndexName)).PostStateMachineEvent("off");
						       Scene.FindById(GetBgMusicName(newIndexName)).PostStateMachineEvent("on");
						       Lightbulb.PostStateMachineEvent(GetLightbulbStateName(newIndexName));
					       },
					       true)
				       : new FuncAction(() => { }, true);
		}

		#endregion

		#region Static

		public static string ToRoundedString(double value, bool useBillion, bool useMillion)
		{
			if (useBillion)
				return GetCorrectedValue(value, Billion, "B");
			if (useMillion)
				return GetCorrectedValue(value, Million, "M");
			// With neither flag set, values below 10,000 are shown unscaled, and values from
			// 10,000 up are divided by 1,000; so 9,999 stays whole, while 25,000 becomes 25
			// followed by K.
			return value >= 10000 ? GetCorrectedValue(value, Thousand, "K") : value.ToCommaSeparatedString();
		}

		private static string GetCorrectedValue(double value, int denominator, string prefix)
		{
			// The division is done in double arithmetic, so a fraction such as 2.5 reaches
			// ToCommaSeparatedString before the suffix is added.
			return (value / denominator).ToCommaSeparatedString() + prefix;
		}

		#endregion
	}
}
