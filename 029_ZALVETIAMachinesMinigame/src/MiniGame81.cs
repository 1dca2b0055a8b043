/*
 * Runs a sector-wheel bonus round: each bonus response becomes an ordered sequence of engine
 * messages, and the top panel stays hidden while the round runs. Every response yields a win
 * message and a message chosen by its last icon. A finished level adds a payout phase in which
 * each additional icon lands on a sector, building up a running total win and a multiplier. On
 * restore, saved picks are replayed: sector values are first halved back to their starting state,
 * then doubled again pick by pick. Fields keep running totals across calls, so responses must be
 * converted in the order they arrive.
 */
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame81 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Used as the pick count of the initial round message.
        /// </summary>
        private const int ITEMS_COUNT = 12;
        /// <summary>
        /// Stride between sectors boosted by the same icon: an icon n affects indices n-1, n-1+4,
        /// n-1+8 and so on.
        /// </summary>
        private const int SECTOR_STEP = 4;
        private const int SECTORS_COUNT = 24;
        private const string DRAGON_INDEX = "DragonIndex";
        private const string MULTIPLIER_ON_SECTOR = "multiplierCount";
        private int _winDragonIndex;
        private int _totalWin;
        /// <summary>
        /// Set when restore messages were built, so the next ready round starts itself once.
        /// </summary>
        private bool _isRestored;
        /// <summary>
        /// Last icon of the latest response. GetCommonMessage writes it and the switch in
        /// GetSpecificMessage reads it.
        /// </summary>
        private int _currentWinIndex;
        /// <summary>
        /// Starts at 1 and goes up on multiplier icons (-2) and on repeat sector hits; a final
        /// multiply message is sent only once it exceeds 1.
        /// </summary>
        private int _multiplier = 1;

        /// <summary>
        /// Paired sectors: a landing on either one pays both sectors' values.
        /// </summary>
        private readonly List<int> _doubleWinSectors = new List<int> {11, 23};
        /// <summary>
        /// Sectors already hit in the payout phase, in hit order; a repeat hit raises _multiplier
        /// and is not added again.
        /// </summary>
        private readonly List<int> _selectedSectors = new List<int>();

        public MiniGame81(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 81, gameService, startParams, game)
        {
        }

        public override void Start()
        {
            base.Start();
            // Hides the top panel for the whole minigame; Stop shows it again.
            EventAggregator.SendMessageAsync(new TopPanelVisible(false));
        }

        public override void Stop()
        {
            base.Stop();
            EventAggregator.SendMessageAsync(new TopPanelVisible(true));
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var initMessage = new RoundMessage(MessageResult.ChangeState);
            var restoredicons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var selections = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            if (restoredicons.Count > 0)
            {
                _isRestored = true;
                // Values arrive with boosts already applied. Halving each boosted stride returns
                // them to the state before any pick, so the replay can double them again in order.
                // Integer division drops any odd remainder.
                DecreaseValues(bonusMessage, restoredicons);
                // Working copy that keeps the doubling from every pick, so pick i sees the boosts
                // from picks 0 through i.
                var newValues = new List<int>(bonusMessage.values);
                for (var i = 0; i < restoredicons.Count; i++)
                {
                    var restoreIconId = restoredicons[i];
                    if (restoreIconId > 0)
                    {
                        // Example: icon 3 with 24 values doubles indices 2, 6, 10, 14, 18 and 22.
                        // Icons of zero or less change nothing.
                        for (var j = restoreIconId - 1; j < bonusMessage.values.Count; j += SECTOR_STEP)
                        {
                            newValues[j] *= 2;
                        }
                    }

                    // Each replayed pick gets its own copy of the values, so later doubling leaves
                    // earlier messages unchanged.
                    var response = new BonusLevelResponse
                    {
                        values = new List<int>(newValues),
                        icons = new List<long> {restoreIconId},
                        userSelection = selections[i]
                    };
                    // Enumerating here runs the iterator at once, so the total win and the
                    // multiplier advance during restore as they do in live play.
                    foreach (var message in ConvertResponseToMessage(response, 0))
                    {
                        RestoreMessages.Add(message);
                    }
                }
            }

            // Runs after DecreaseValues, so the initial board shows the halved starting values.
            InitializeStartMessage(initMessage, bonusMessage);
            return new NextRoundMessage(0, initMessage);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = ITEMS_COUNT;
            SetValuesInSectors(initMessage, bonusMessage);
        }

        private static void SetValuesInSectors(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.AllValues = bonusMessage.values.Cast<object>();
            // Sector positions 0..Count-1, matching AllValues one to one.
            initMessage.OtherValues = Enumerable.Range(0, bonusMessage.values.Count).Cast<object>();
        }

        /// <summary>
        /// Iterator: the state fields change only as the caller enumerates, in yield order.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            yield return GetWinMessage(response);
            yield return GetSpecificMessage(response);
            if (BonusGameState == BonusState.LevelFinished)
            {
                yield return GetLoseMessage(response);
                yield return new RoundMessage(MessageResult.WaitWin);
                for (var i = 0; i < response.additionalIcons.Count; i++)
                {
                    if (i > 0)
                    {
                        // Every landing after the first is preceded by a RoundStart, so each
                        // dragon plays as its own round.
                        yield return new RoundMessage(MessageResult.RoundStart);
                    }

                    var sectorIndex = response.additionalIcons[i];
                    var message = new RoundMessage(MessageResult.CreateObjectAtPos);
                    message.SetValue(DRAGON_INDEX, i);
                    message.SelectedValue = sectorIndex;
                    message.SetValue("SectorsCount", Enumerable.Range(0, SECTORS_COUNT));
                    // Copy taken before this sector is recorded, so the message lists only earlier
                    // hits.
                    message.SetValue("SelectedSectors", new List<int>(_selectedSectors));
                    if (_doubleWinSectors.Contains(sectorIndex))
                    {
                        message.Name = "DoubleWin";
                        // Example: sectorIndex 23 gives anotherIndex 11, and _totalWin grows by
                        // values[23] + values[11].
                        var anotherIndex = sectorIndex == _doubleWinSectors[0] ? _doubleWinSectors[1] : _doubleWinSectors[0];
                        message.SetValue("AnotherIndex", anotherIndex);
                        _totalWin += response.values[sectorIndex] + response.values[anotherIndex];
                    }
                    else
                    {
                        _totalWin += response.values[sectorIndex];
                        message.Name = "OrdinaryWin";
                    }
                    message.TotalWin = _totalWin;
                    yield return message;
                    // A sector that was already hit adds a multiplier step instead of being
                    // recorded twice.
                    if (_selectedSectors.Contains(sectorIndex))
                    {
                        var multiplierMessage = new RoundMessage(MessageResult.CreateObjectAtPos) {SelectedValue = sectorIndex};
                        multiplierMessage.Name = "MultiplierOnSector";
                        multiplierMessage.SetValue(MULTIPLIER_ON_SECTOR, ++_multiplier);
                        yield return multiplierMessage;
                    }
                    else
                    {
                        _selectedSectors.Add(sectorIndex);
                    }
                }
                if (_multiplier > 1)
                {
                    var multiplierMessage = new RoundMessage(MessageResult.FinalMultiply)
                    {
                        SelectedValue = _multiplier,
                        TotalWin = (int)(response.totalWin/response.totalbet)
                    };
                    yield return multiplierMessage;
                }
                yield return new RoundMessage(MessageResult.ShowResult);
                // Round 1 carries the finish message that ends the level.
                yield return new NextRoundMessage(1, GetFinishMessage(response));
            }
        }

        private IMessageCore GetWinMessage(BonusLevelResponse response)
        {
            IMessageCore winMessage = GetCommonMessage(response);
            winMessage.Result = MessageResult.Win;
            return winMessage;
        }

        private IMessageCore GetLoseMessage(BonusLevelResponse response)
        {
            var loseResult = GetCommonMessage(response);
            loseResult.Result = MessageResult.SetWinState;
            // Keeps only zIcons entries of type Icon and turns each value into an en-US decimal
            // string.
            loseResult.States = response.zIcons.OfType<Icon>().Select(x => ToStringCulture(x.value));
            return loseResult;
        }

        private IMessageCore GetSpecificMessage(BonusLevelResponse response)
        {
            var specificMessage = GetCommonMessage(response);
            // Reads the index that GetCommonMessage set just above from this response's last icon.
            switch (_currentWinIndex)
            {
                case 0:
                    specificMessage.Name = "Go";
                    break;
                case -1:
                    specificMessage.Name = "WinDragon";
                    // Pre-increment, so the first WinDragon sends 1.
                    specificMessage.SetValue(DRAGON_INDEX, ++_winDragonIndex);
                    break;
                case -2:
                    specificMessage.Name = "Multiplier";
                    specificMessage.SetValue(MULTIPLIER_ON_SECTOR, ++_multiplier);
                    break;
                default:
                {
                    specificMessage.Name = "Boost";
                    SetValuesInSectors(specificMessage, response);
                    var boostCounts = new List<object>();
                    // Lists the same stride that DecreaseValues and the restore doubling use,
                    // bounded by 24 sectors; icon 2 gives 1, 5, 9, 13, 17, 21.
                    for (var i = _currentWinIndex - 1; i < SECTORS_COUNT; i += SECTOR_STEP)
                    {
                        boostCounts.Add(i);
                    }
                    specificMessage.SetValue("BoostTexts", boostCounts);
                    WinMessageToString(specificMessage, _currentWinIndex);
                    break;
                }
            }
            return specificMessage;
        }

        private IRoundMessage GetCommonMessage(BonusLevelResponse response)
        {
            // GetWinMessage and GetSpecificMessage both call this, so the same value is written
            // twice per response. An empty icons list makes Last throw.
            _currentWinIndex = (int)response.icons.Last();
            var message = GetRoundMessage(0, 0, 0, response.userSelection);
            WinMessageToString(message, (int)response.icons.Last());
            return message;
        }

        private static void WinMessageToString(IRoundMessage message, int value)
        {
            message.SetValue("WinIndex", ToStringCulture(value));
        }

        private static string ToStringCulture(int value)
        {
            // The "D" format with a fixed en-US culture gives plain digits, with a leading minus
            // for negative icons such as -1 and -2.
            return value.ToString("D", new CultureInfo("en-US"));
        }

        private static void DecreaseValues(BonusLevelResponse bonusMessage, IEnumerable<int> icons)
        {
            // Only positive icons are boosts, so 0 and negative icons are skipped.
            foreach (var icon in icons.Where(icon => icon > 0))
            {
                for (var j = icon - 1; j < bonusMessage.values.Count; j += SECTOR_STEP)
                {
                    bonusMessage.values[j] /= 2;
                }
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // The flag is cleared first, so only the first ready round after a restore starts
            // itself.
            if (_isRestored)
            {
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }
    }
}
