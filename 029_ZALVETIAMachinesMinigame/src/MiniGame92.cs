/*
 * Runs a 16-item pick game whose results advance one of four persons or, on a zero result, every
 * person at once. _winSteps holds each person's step count and is updated by
 * ConvertResponseToMessage for both live picks and replayed restore records. When the bonus
 * finishes, persons whose step count equals 4 are reported as winners. A win or lose state is also
 * set by comparing the total amount with the largest start value.
 */
using static MinigameEngine.Infrastructure.Messaging.MessageResult;
namespace ZALVETIA.Machines.Minigame
{
	using MinigameEngine.Infrastructure.Messaging;
	using ReelsEngine.V2ToV3Migration;
	using Evtero.Components;
	using MinigameEngine.Core.Messaging;
	using Evtero.Scene.V2;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Slots.Common;
	using Slots.Common.API.Model.Machine;
	using Slots.Common.Machines;
	using Slots.Common.Plugin;
	using Evtero.Actions;

	public class MiniGame92 : MiniGamePluginV3.MiniGamePluginV3
	{
		private const int PERSONS_COUNT = 4;
		private const int ITEMS_COUNT = 16;
		private const string PERSONS_INDEXES_PATTERN = "personsIndexes";
		/// <summary>
		/// Step counter per person, indexed by result value minus one.
		/// </summary>
		private readonly int[] _winSteps = new int[PERSONS_COUNT];
		private int[] _values;
		/// <summary>
		/// Set only when restore replayed records, so OnRoundReady starts the round once on its
		/// own.
		/// </summary>
		private bool _isRestored;

		public MiniGame92(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
			: base(1, 92, gameService, startParams, game)
		{
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			InitStart(initMessage, bonusMessage);
			base.InitializeStartMessage(initMessage, bonusMessage);
		}

		private void InitStart(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			// _values keeps the start values for the finish comparison; every item index from 0 to
			// values.Count-1 is sent as a result index.
			_values = bonusMessage.values.ToArray();
			initMessage.Picks = ITEMS_COUNT;
			initMessage.AllValues = bonusMessage.values.Cast<object>();
			initMessage.SetValue("ResultsIndexes", Enumerable.Range(0, bonusMessage.values.Count) );
		 }

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			RoundMessage startMessages = new RoundMessage(RestoreRound);

			InitStart(startMessages, bonusMessage);

			List<int> record = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			List<int> choise = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");

			// Replay happens only when both lists are present, non-empty and the same length.
			// Otherwise restore begins from round 0.
			if (record != null && choise != null && record.Count > 0 && choise.Count == record.Count)
			{
				_isRestored = true;

				for (int i = 0; i < record.Count; i++)
				{
					// A synthetic response carries only the saved result and choice. With icons
					// null, ConvertResponseToMessage reads the result from levelAmount.
					BonusLevelResponse response = new BonusLevelResponse
					{
						levelAmount = record[i],
						userSelection = choise[i],
					};

					foreach (var message in ConvertResponseToMessage(response, 0))
					{
						RestoreMessages.Add(message);
					}
				}

				return new NextRoundMessage(1, startMessages);
			}

			return new NextRoundMessage(0, startMessages);
		}

		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
		{
			// The result is the icon at the selected index in live play, or levelAmount when icons
			// are absent.
			int winCount = (int) (response.icons == null ? (int) response.levelAmount : response.icons[response.userSelection]);
			IRoundMessage message = GetRoundMessage(0, 0, winCount, response.userSelection);

			// A zero result is a loss that advances all four persons, and the step counts are
			// captured before the increment.
			if (winCount == 0)
			{
				message.Result = MessageResult.Lose;
				message.SetValue(PERSONS_INDEXES_PATTERN, Enumerable.Range(0, PERSONS_COUNT));
				message.SetValue("winSteps", new List<int>(_winSteps));

				for (int i = 0; i < _winSteps.Length; i++)
				{
					_winSteps[i]++;
				}
			}
			else
			{
				message.Result = MessageResult.WinMinigame;
				// A result of 3 moves person index 2, reporting its step before the increment.
				int personIndex = winCount - 1;
				message.SetValue("personIndex", personIndex);
				message.SetValue("winStep", _winSteps[personIndex]);
				_winSteps[winCount - 1]++;
			}

			message.DynamicActions.Add("ResetParticle", ResetParticle());
			yield return message;

			List<int> winPersons;

			if (BonusGameState == BonusState.Finished)
			{
				winPersons = new List<int>();

				for (int i = 0; i < _winSteps.Length; i++)
				{
					// A person wins by reaching exactly 4 steps.
					if (_winSteps[i] == PERSONS_COUNT)
					{
						winPersons.Add(i);
					}
				}

				RoundMessage winPersonsMessage = new RoundMessage(MessageResult.MaxWin);
				winPersonsMessage.SetValue("winPersons", winPersons);
				yield return winPersonsMessage;

				if (response.icons != null)
				{
					yield return new RoundMessage(MessageResult.DimRound) { AllValues = response.icons.Cast<object>() };
				}

				yield return new RoundMessage(MessageResult.ResetFSM);

				int maxValue = _values[0];
				// Appending the first value leaves the maximum unchanged, so this is the largest
				// start value; the finish shows "win" only when the total amount exceeds it.
				maxValue = _values.Concat(new[] { maxValue }).Max();
				bool isWin = maxValue < response.amount;
				IRoundMessage finishMessage = GetFinishMessage(response, GetFormula(response));
				finishMessage.SetValue("winState", isWin ? "win" : "lose");

				yield return new NextRoundMessage(2, finishMessage);
			 }
		 }

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
		{
			// Starts the current round only on the first ready event after a replayed restore,
			// then clears the flag. Other ready events do nothing here.
			if (_isRestored)
			{
				_isRestored = false;
				MiniGameEngine.CurrentRound.Start();
			}
		}

		private AbstractAction ResetParticle()
		{
			return new FuncIntervalAction(() =>
			{
				// Looked up when the action runs, so it resets particles in whatever scene is
				// current at that moment.
				SceneObject topPanel = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>("win_anim");

				foreach (var particle in topPanel.FindByType<ParticleSceneObject>())
				{
					particle.Reset();
				}

			}, true);
		}

		private string GetFormula(BonusLevelResponse response)
		{
			// Builds "multiplier X bet = win", with the multiplier computed as total win divided
			// by total bet. For example, a win of 500 on a bet of 100 gives a multiplier of 5.
			return $"{ZALVETIA.Machines.StringFormater.StringSeparatedByCommaFromNumber(((double) response.totalWin / response.totalbet))} X {ZALVETIA.Machines.StringFormater.StringSeparatedByCommaFromNumber((double) response.totalbet)} = {ZALVETIA.Machines.StringFormater.StringSeparatedByCommaFromNumber(response.totalWin)}";
		}
	}
}
