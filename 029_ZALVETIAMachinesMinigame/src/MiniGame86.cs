/*
 * Runs a pick-based bonus game in which server responses are turned into round messages for the
 * scene. The Converter delegate routes each response first to the intro handler, which reads the
 * player's lives and sets up the garden board, and then to the garden handler for every later
 * pick. Each pick is a win, a boost or a lose: wins advance a step counter that has progress
 * checkpoints, boosts double the prize ladder, and losses use up a heart. When the game reaches
 * the end of user interaction, unopened items are revealed and play moves to the win or lose end
 * round, depending on whether the step count reached its target. Restoring rebuilds the same
 * counters by replaying the recorded picks.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Collections.Generic;
using System.Linq;
using BonusGameMessageResult = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame86 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Round indices passed as the first argument of NextRoundMessage; the literals 2 and 3
        /// used when the garden ends match EndWin and EndLose.
        /// </summary>
        private static class Rounds
        {
            public const int Intro = 0;
            public const int Garden = 1;
            public const int EndWin = 2;
            public const int EndLose = 3;
        }

        #region Fields

        // Progress states
        private int _progressStep = -1;
        /// <summary>
        /// Win counts at which the background advances. _progressStep holds the index of the last
        /// checkpoint reached, so -1 means none, and reaching step 4 makes it 1.
        /// </summary>
        private readonly List<int> _progressCheckpoints = new() { 2, 4, 6 };

        // State and progress
        private int _lives;
        /// <summary>
        /// Number of lose picks so far; together with _lives it decides which heart indices are
        /// shown as lost.
        /// </summary>
        private int _fails;
        /// <summary>
        /// Number of win picks so far; it is compared with STEP_COUNT to choose the end round.
        /// </summary>
        private int _step;
        /// <summary>
        /// True once seven or more wins have been collected, so six wins still lead to the lose end
        /// round.
        /// </summary>
        private bool IsBigWin => _step >= STEP_COUNT;
        private string WinType => IsBigWin ? WinState : LoseState;

        // Prize
        private const int STEP_COUNT = 7;
        private const int GARDEN_ITEMS_COUNT = 15;
        private const int BOOST_MULTIPLIER = 2;
        /// <summary>
        /// Prize ladder, sorted ascending from the response values and doubled in place on each
        /// boost.
        /// </summary>
        private List<int> _stepValues = new();

        // Selected
        private readonly List<int> _selectedItems = new();

        // Work with query messages
        private System.Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;

        // Message constants
        private const string StepValueKey = "StepValue";
        private const string HeartIndexKey = "HeartIndex";
        private const string WinTypeKey = "WinType";
        private const string BgStateKey = "BgState";

        /// <summary>
        /// Formatted with an item's board position to name the scene item dimmed at the end, so
        /// position 7 gives "item_7".
        /// </summary>
        private const string ItemPattern = "item_{0}";
        private const string DimWinState = "dim_win";
        private const string DimLoseState = "dim_lose";
        private const string DimBoostState = "dim_boost";
        private const string DimStatesKey = "DimStates";
        private const string DimItemsKey = "DimItems";

        private const string LivesKey = "Lives";
        private const string StepIndexesKey = "StepIndexes";
        private const string StepValuesKey = "StepValues";

        private const string LoseState = "lose";
        private const string WinState = "win";
        private const string BoostState = "boost";

        private const string ResetParticleKey = "ResetParticle";

        private const string ParticleWinKey = "particle_win";
        private const string ParticleBoostKey = "particle_boost";
        private const string ParticleLoseKey = "particle_lose";

        #endregion



        /// <summary>
        /// Converter starts as Intro, so the first response after a fresh start goes to the intro
        /// round; restoring replaces it with Garden.
        /// </summary>
        public MiniGame86
        (
            IGameService gameService, 
            MinigameStartParams startParams, 
            SlotsGame game
        ) : base(1, 86, gameService, startParams, game)
        {
            Converter = Intro;
        }



        /// <summary>
        /// Each response goes to whichever round handler Converter holds at the time, so this one
        /// entry point serves both the intro and the garden.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
            => Converter(response);

        #region Change on boost
        /// <summary>
        /// Doubles every prize step in place. For example, [100, 200, 400] becomes [200, 400, 800],
        /// and a second boost leaves four times the original values.
        /// </summary>
        private void ChangeStepValues()
        {
            for (int i = 0; i < _stepValues.Count; i++)
                _stepValues[i] *= BOOST_MULTIPLIER;
        }
        #endregion



        #region Restore messages creator
        /// <summary>
        /// With no recorded picks, only the starting garden is shown. Otherwise each pick is
        /// replayed, one RestoreState_Garden message is added to RestoreMessages, and a garden
        /// round is returned that skips the start animation.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            Converter = Garden;
            _lives = bonusMessage.GetAdditionalValue("LIVES", 0);

            // if didnt open any icons
            if (bonusMessage.additionalIcons is null)
                return new NextRoundMessage(Rounds.Garden, GetStartGardenMessage(bonusMessage));



            // _stepValues, also use in logic
            _stepValues = bonusMessage.values.OrderBy(x => x).ToList();



            List<int> selectedItems = new();
            List<string> selectedStates = new();
            // Replays picks in order. icons gives the board position, and additionalIcons at the
            // same index gives the outcome: 1 is a win, above 1 is a boost, anything else is a
            // lose. Boosts double the already sorted ladder as they are met.
            for (int i = 0; i < bonusMessage.icons.Count; i++)
            {
                int currentStep = (int)bonusMessage.icons[i];
                int additionalGameStatus = bonusMessage.additionalIcons[i];

                selectedItems.Add(currentStep);
                _selectedItems.Add(currentStep);

                // WIN
                if (additionalGameStatus == 1)
                {
                    selectedStates.Add(WinState);
                    _step++;
                }

                // BOOST
                else if (additionalGameStatus > 1)
                {
                    selectedStates.Add(BoostState);
                    ChangeStepValues();
                }

                // LOSE
                else
                {
                    selectedStates.Add(LoseState);
                    _fails++;
                }
            }

            // Scans the checkpoints from highest to lowest for the last one reached. With _step 5,
            // the check against 6 fails and 4 matches, giving _progressStep 1 and a background
            // state of "win1".
            for (int i = _progressCheckpoints.Count - 1; i >= 0; i--)
            {
                if (_step >= _progressCheckpoints[i])
                {
                    _progressStep = i;
                    break;
                }
            }

            // MAIN
            RoundMessage restoreMainRoundMessage = new(BonusGameMessageResult.Default) {
                Result = BonusGameMessageResult.RestoreState_Garden
            };
            // The lives value sent to the scene is two less than _lives, the same offset the
            // starting garden message uses.
            restoreMainRoundMessage.SetValue(LivesKey, (object)(_lives - 2));
            restoreMainRoundMessage.SetValue("selectedIndexes", (object)selectedItems);
            restoreMainRoundMessage.SetValue("selectedStates", (object)selectedStates);
            restoreMainRoundMessage.SetValue(StepIndexesKey, (object)Enumerable.Range(0, _stepValues.Count));
            restoreMainRoundMessage.SetValue(StepValuesKey, (object)_stepValues);
            // Marks the last _fails hearts as lost; for example, 5 lives and 2 fails give indexes
            // [3, 4].
            restoreMainRoundMessage.SetValue(HeartIndexKey, (object)Enumerable.Range(_lives - _fails, _fails).ToList());
            restoreMainRoundMessage.SetValue(StepValueKey, (object)_step);
            restoreMainRoundMessage.SetValue(BgStateKey, (object)(_progressStep < 0 ? "default" : $"{WinState}{_progressStep}"));
            restoreMainRoundMessage.Picks = GARDEN_ITEMS_COUNT;
            restoreMainRoundMessage.SelectionArgs = new SelectionEventArgs(selectedItems, -1);


            RestoreMessages.Add(restoreMainRoundMessage);

            // INTRO ROUND
            RoundMessage restoreIntroductionRoundMessage = new(BonusGameMessageResult.Default) { 
                Result = BonusGameMessageResult.MatchActivation,
            };
            // The main state travels through RestoreMessages above; this returned round carries
            // only the match-activation result.
            return new NextRoundMessage(Rounds.Garden, restoreIntroductionRoundMessage) { PlayStartAnimation = false };
        }
        #endregion



        #region Rounds
        /// <summary>
        /// Reads the lives from the icon under the player's pick, shows all icons with that pick
        /// opened, then queues the garden round. Converter switches to Garden only once the caller
        /// has enumerated past the last yield.
        /// </summary>
        private IEnumerable<IMessageCore> Intro(BonusLevelResponse response) 
        {
            _lives = (int)response.icons[response.userSelection];

            // Open matched icon
            yield return new RoundMessage(BonusGameMessageResult.Default) {
                Result = BonusGameMessageResult.IntroductionGame,
                AllValues = response.icons.Cast<object>(),
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };

            // Prepare garden
            yield return new NextRoundMessage(Rounds.Garden, GetStartGardenMessage(response));

            Converter = Garden;
        }

        /// <summary>
        /// Handles one garden pick. The first response value decides the outcome: equal to BigWin
        /// is a win, greater is a boost, lower is a loss. The pick is recorded first so that the
        /// final reveal leaves it out.
        /// </summary>
        private IEnumerable<IMessageCore> Garden(BonusLevelResponse response)
        {
            // Main round message
            RoundMessage message = new(BonusGameMessageResult.Default);

            // Add selected item
            _selectedItems.Add(response.userSelection);

            // Checks
            bool isWin = response.values.First() == (int)MatchActivationResult.BigWin;
            bool isBoost = response.values.First() > (int)MatchActivationResult.BigWin;



            // WIN
            if (isWin)
            {
                _step++;
                message.Result = BonusGameMessageResult.MatchActivationLuckyUp;
                message.SetValue(StepValueKey, (object)_step);
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleWinKey));
            }

            // BOOST
            else if (isBoost)
            {
                ChangeStepValues();
                message.Result = BonusGameMessageResult.MatchActivationBoost;
                message.SetValue(StepValueKey, (object)_step);
                message.SetValue(StepIndexesKey, (object)Enumerable.Range(0, _stepValues.Count));
                message.SetValue(StepValuesKey, (object)_stepValues);
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleBoostKey));
            }

            // LOSE
            else
            {
                _fails++;
                message.Result = BonusGameMessageResult.MatchActivationLuckyDown;
                // Sends a single index, the heart just lost. For example, with 5 lives the first
                // fail gives 4, the same index the restore list [4] would mark.
                message.SetValue(HeartIndexKey, (object)(_lives - _fails));
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleLoseKey));
            }

            message.SelectionArgs = GetSelectionArgs(response.userSelection);
            yield return message;

            // If win - check new progress step
            if (isWin && _progressCheckpoints.Contains(_step))
            {
                // Only wins can reach a checkpoint, and because _step grows by one per win, each
                // checkpoint is met once.
                _progressStep++;
                yield return GetProgressStepMessage();
            }

            // SECOND PART
            if (BonusGameState is BonusState.EndUserInteraction)
            {
                // Stop current state
                StopMessagesQueue(true);
                // Pending messages are stopped and cleared before the reveal and finish messages
                // are yielded.
                ClearMessagesQuery();

                // Reveal unopened items
                yield return GetFinalMessage(response);

                // Final game message
                IRoundMessage finishMessage = GetFinishMessage(response, GetFormula(response));
                // "win" or "lose", from IsBigWin, tells the end round which outcome to show.
                finishMessage.SetValue(WinTypeKey, (object)WinType);

                // Go to end game rounds
                yield return new NextRoundMessage(IsBigWin ? 2 : 3, finishMessage);
            }
        }
        #endregion



        /// <summary>
        /// Builds the PathUp message that switches the background to "win" followed by the
        /// checkpoint index, such as "win2" after the sixth win.
        /// </summary>
        private IRoundMessage GetProgressStepMessage()
        {
            RoundMessage message = new(BonusGameMessageResult.Default);
            message.Result = BonusGameMessageResult.PathUp;
            message.SetValue(BgStateKey, (object)$"{WinState}{_progressStep}");
            return message;
        }



        // Action for reset particles
        private AbstractAction ResetParticle(string particleId)
        {
            // The action looks up the particle container in the current round's scene when it
            // runs, not when it is built, and resets every particle scene object found under it.
            return new FuncIntervalAction(() =>
            {
                var particles = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(particleId).FindByType<ParticleSceneObject>();
                foreach (var particle in particles)
                {
                    particle.Reset();
                }
            }, true);
        }



        #region Garden Messages
        /// <summary>
        /// Builds the dimming message for items the player never opened. For each zIcon not in
        /// _selectedItems, it adds the item name and a dim state chosen by the same BigWin
        /// comparison used for a pick, so the two lists stay index-aligned.
        /// </summary>
        private IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            List<string> states = new();
            List<string> items = new();

            foreach (var item in response.zIcons)
            {
                if (!_selectedItems.Contains(item.position))
                {
                    items.Add(string.Format(ItemPattern, item.position));
                    states.Add(item.value == (int)MatchActivationResult.BigWin
                        ? DimWinState
                        : item.value > (int)MatchActivationResult.BigWin
                            ? DimBoostState
                            : DimLoseState);
                }
            }

            // Main round message
            RoundMessage final = new(BonusGameMessageResult.Default) {
                Result = BonusGameMessageResult.MatchesDimming
            };
            
            final.SetValue(DimStatesKey, (object)states);
            final.SetValue(DimItemsKey, (object)items);

            return final;
        }
        #endregion



        #region Start Garden Messages
        /// <summary>
        /// Sorts the response values ascending into _stepValues, which later boosts double. For
        /// example, values [300, 100, 200] give steps [100, 200, 300] with indexes 0 to 2. Restore
        /// also uses this when no picks were made.
        /// </summary>
        private IRoundMessage GetStartGardenMessage(BonusLevelResponse response)
        {
            _stepValues = response.values.OrderBy(x => x).ToList();
            IEnumerable<int> indexes = Enumerable.Range(0, _stepValues.Count);

            // MAIN
            RoundMessage mainRoundMessage = new(BonusGameMessageResult.Default) {
                Result = BonusGameMessageResult.BonusGameIntroductionShown,
                Picks = GARDEN_ITEMS_COUNT,
            };
            mainRoundMessage.SetValue(LivesKey, (object)(_lives - 2));
            mainRoundMessage.SetValue(StepIndexesKey, (object)indexes);
            mainRoundMessage.SetValue(StepValuesKey, (object)_stepValues);

            return mainRoundMessage;
        }
        #endregion



        // Play music mute action
        protected override void OnRoundLoaded(object sender, System.EventArgs e)
        {
            base.OnRoundLoaded(sender, e);

            // At the end of user interaction, the main music object, if present, is sent a "mute"
            // event.
            if (BonusGameState == BonusState.EndUserInteraction)
            {
                var musicMain = Scene.FindById<SceneObject>("sound_main");
                musicMain?.PostStateMachineEventAsync("mute");
            }
        }



        #region Extensions
        /// <summary>
        /// Builds the win line as multiplier X bet = total. For example, totalWin 500 and totalbet
        /// 50 give a multiplier of 10, so the line reads "10 X 50 = 500", with each number passed
        /// through the comma-separated formatter.
        /// </summary>
        private string GetFormula(BonusLevelResponse response)
        {
            string win = StringFormater.StringSeparatedByCommaFromNumber((double)response.totalWin / response.totalbet);
            string bet = StringFormater.StringSeparatedByCommaFromNumber((double)response.totalbet);
            string total = StringFormater.StringSeparatedByCommaFromNumber(response.totalWin);

            return $"{win} X {bet} = {total}";
        }
        #endregion
    }
}
