/*
 * A two-phase pick bonus whose response handler is swapped through the Converter delegate. Intro
 * handles the first pick, which sets the lives, and then hands over to Garden. Garden treats each
 * later pick as a step forward or a lost life, tracking _step, _fails and _selectedItems. At
 * BonusState.End it stops the queue, dims unchosen items unless StepCount was reached, and yields
 * the finish round. CreateRestoreMessages points Converter at Garden and replays stored picks
 * through it, so the same counters are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Scene.V2;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame76 : MiniGamePluginV3.MiniGamePluginV3
    {       
        /// <summary>
        /// Steps needed for the big win; it is also added to the lives to form Picks.
        /// </summary>
        private const int StepCount = 9;

        private const string StepValueKey = "StepValue";

        private const string BgAnimIndexKey = "BgAnimIndex";

        private const string HeartIndexKey = "HeartIndex";

        private const string WinTypeKey = "WinType";

        private const string ItemPattern = "item_{0}";

        private const string DimWinState = "dim_win";

        private const string DimLoseState = "dim_lose";

        private const string SimStatesKey = "DimStates";

        private const string DimItemsKey = "DimItems";

        private const string LivesKey = "Lives";

        private const string StepIndexesKey = "StepIndexes";

        private const string StepValuesKey = "StepValues";

        private const string LoseState = "lose";

        private const string WinState = "win";

        private const string ResetParticleKey = "ResetParticle";

        private const string ParticleWinKey = "particle_win";

        private const string ParticleLoseKey = "particle_lose";

        /// <summary>
        /// Step counts that trigger a background animation; _stepAnimIndex numbers them 0, 1 and 2
        /// in the order they play.
        /// </summary>
        private static readonly int[] StepAnims = new[] { 3, 5, 8 };

        private readonly List<int> _selectedItems = new List<int>(StepCount + 5);

        /// <summary>
        /// Starts as Intro; it becomes Garden on restore or once Intro has been enumerated to its
        /// end.
        /// </summary>
        private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;

        private int _lives;

        private int _fails;

        private int _step;

        private int _stepAnimIndex;

        /// <summary>
        /// After the fifth winning pick, _step is 5, which is in StepAnims, so this is true.
        /// </summary>
        private bool IsShowStepAnim => Array.IndexOf(StepAnims, _step) >= 0;

        private bool IsBigWin => _step >= StepCount;

        private string WinType => IsBigWin ? WinState : LoseState;

        public MiniGame76(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game) :
            base(1, 76, gameService, startParams, game)
        {
            Converter = Intro;
            _stepAnimIndex = 0;
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            return Converter(response);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            Converter = Garden;
            // Round 0 means no garden pick was made yet, so the lives come from the chosen intro
            // icon.
            if (bonusMessage.bonusRound == 0)
            {
                _lives = (int)bonusMessage.icons[bonusMessage.userSelection];
                return new NextRoundMessage(1, GetStartGardenMessage(bonusMessage));
            }
            else
            {
                // Otherwise the lives come from the FAILS list, indexed by NUMBER_OF_ROOM (default
                // 0).
                var numberOfRooms = bonusMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM", 0);
                _lives = bonusMessage.GetAdditionalValueList<int>("FAILS")[numberOfRooms];
                var initMessage = GetStartGardenMessage(bonusMessage);
                // Stored picks and their values are zipped into synthetic responses (Zip stops at
                // the shorter list), so Garden rebuilds _step, _fails and _selectedItems while its
                // messages become restore messages.
                foreach (var bm in bonusMessage.icons.Zip(bonusMessage.additionalIcons, (s, v) => new { Selection = s, Value = v })
                    .Select(x => new BonusLevelResponse { userSelection = (int)x.Selection, values = new List<int> { (int)x.Value } }))
                {
                    RestoreMessages.AddRange(Converter(bm));
                }
                return new NextRoundMessage(1, initMessage);
            }
        }

        private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
        {
            _lives = (int)response.icons[response.userSelection];
            yield return new RoundMessage(MessageResult.CustomAction)
            {
                Result = MessageResult.FreeSpin,
                AllValues = response.icons.Cast<object>(),
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };
            yield return new NextRoundMessage(1, GetStartGardenMessage(response));
            // This runs after the last yield, so the switch only happens once the caller
            // enumerates past the start message.
            Converter = Garden;
        }

        private IEnumerable<IMessageCore> Garden(BonusLevelResponse response)
        {
            var message = new RoundMessage(MessageResult.CustomAction);
            _selectedItems.Add(response.userSelection);
            // A first value above zero counts as a step; First throws if values is empty.
            if (response.values.First() > 0)
            {
                message.Result = MessageResult.FreeSpin;

                _step++;
                message.SetValue(StepValueKey, _step);
                // The third step gives [0] and moves _stepAnimIndex to 1, while steps not in
                // StepAnims send an empty list.
                message.SetValue(BgAnimIndexKey, !IsShowStepAnim
                    ? Enumerable.Empty<int>()
                    : new[] { _stepAnimIndex++ });
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleWinKey));
            }
            else
            {
                message.Result = MessageResult.Lose;
                _fails++;
                // Lives left: with _lives 3, the first fail sends 2.
                message.SetValue(HeartIndexKey, _lives - _fails);
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleLoseKey));
            }
            message.SelectionArgs = GetSelectionArgs(response.userSelection);
            yield return message;

            if (BonusGameState == BonusState.End)
            {
                // Pending messages are stopped and cleared before the final ones are yielded.
                StopMessagesQueue(true);
                ClearMessagesQuery();
                // The dim reveal appears only on a finish below StepCount, and the finish goes out
                // as round 2.
                if (!IsBigWin)
                {
                    yield return GetFinalMessage(response);
                }
                var finishMessage = GetFinishMessage(response, GetFormula(response));
                finishMessage.SetValue(WinTypeKey, WinType);
                yield return new NextRoundMessage(2, finishMessage);
            }
        }

        private AbstractAction ResetParticle(string particleId)
        {
            // Deferred, so the particles under the object with that id are found and reset when
            // the action runs.
            return new FuncIntervalAction(() =>
            {
                foreach (var particle in MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(particleId).FindByType<ParticleSceneObject>())
                {
                    particle.Reset();
                }
            }, true);
        }

        private IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            var states = new List<string>();
            var items = new List<string>();
            // Only positions the player never picked are dimmed, as a win when the value is
            // positive and as a loss otherwise.
            foreach (var icon in response.zIcons.Where(icon => !_selectedItems.Contains(icon.position)))
            {
                items.Add(string.Format(ItemPattern, icon.position));
                states.Add(icon.value > 0 ? DimWinState : DimLoseState);
            }
            var message = new RoundMessage(MessageResult.CustomAction)
            {
                Result = MessageResult.Result
            };
            message.SetValue(SimStatesKey, states);
            message.SetValue(DimItemsKey, items);
            return message;
        }

        private IRoundMessage GetStartGardenMessage(BonusLevelResponse response)
        {
            // Step values are sorted ascending and paired with indexes: values [30,10,20] give
            // [10,20,30] with [0,1,2].
            var order = response.values.OrderBy(x => x).ToList();
            var range = Enumerable.Range(0, order.Count);
            var message = new RoundMessage(MessageResult.CustomAction)
            {
                Result = MessageResult.ActionGame,
                Picks = _lives + StepCount
            };
            message.SetValue(LivesKey, _lives - 2);
            message.SetValue(StepIndexesKey, range);
            message.SetValue(StepValuesKey, order);
            return message;
        }

        /// <summary>
        /// Shaped like "ratio X bet = win", where the ratio is totalWin over totalbet; for example,
        /// a win of 500 on a bet of 50 gives 10 X 50 = 500.
        /// </summary>
        private string GetFormula(BonusLevelResponse response)
        {
            return string.Format("{0} X {1} = {2}",
                StringFormater.StringSeparatedByCommaFromNumber((double)response.totalWin / response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber((double)response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
        }
    }
}
