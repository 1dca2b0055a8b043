// The game server's MAAS routes (the machines whose API posts to SLOTID/ROUTE), on the same
// machine configuration, balance and spin play as the classic routes:
//   POST /ID/bets        the bets, each under its token (the bet's value, as the machines read the
//                         tokens as their bets): {Bets: {TOKEN: {Value, Mode}}, LastBet,
//                         HigherMaxBet, OriginalMaxBet};
//   POST /ID/startGame   the field of the last spin (or of the strips' tops), the balance, the
//                         bets (under Bets, as /bets answers them), the last bet, the scatter's paytable (ScatIcons: [{IconId, Value}],
//                         or {ScatIcons: [...]} where the machine reads that form), the wheel's jackpots (Jackpots: see MachineConfiguration.WheelJackpots; none by default), the jackpots' wheel's icons (JackpotWheel) and the route the
//                         client asks next (spin, or freeSpin while free spins are left, reSpin while re-spins are, wheel and the wheel,
//                         WheelsStatus: {Wheels}, while a paid spin's wheel is open), the prize belts where
//                         the machine has them (BeltsConfig: {BgBelt, FsBelt, SfsBelt}, each [{PrizeType, Multiplier, Position}]; BgBeltsByBet: see
//                         MachineConfiguration.BeltProgress),
//                         the re-spins or free spins under way as the last answer told them (ReSpins, also as Respins, which 424's
//                         start reads, RespinMode, ChestRewards, Multipliers, FreeSpins, AccumulatedWin, CollectedWinSum, BoostFeature, ScatValues)
//                         and, where their answers tell NewStickyIcons, the cells the re-spins' sticky icons hold
//                         (PreviousStickyIcons: {Replacements: {"x_REEL_ROW": {toIcon}}}, as 424's start reads them);
//   POST /ID/spin        {betToken, requestGUID, trackingData, activeProgression}: a paid spin at the token's bet on all lines, which costs the bet once
//                         (one whose trackingData tells IsFastSpin counted in FastSpins);
//   POST /ID/freeSpin    {requestGUID}: one of the free spins left;
//   POST /ID/reSpin      {requestGUID}: one of the re-spins left (a paid spin that shows ReSpinsForIcons or
//                         more of the configuration's ReSpinsIcon gives ReSpinsWon of them, played first, as a free spin does
//                         where FreeSpinsReSpins; their sticky icons stay, see MachineConfiguration.ReSpinsStickyIcons); its
//                         WinAmount the re-spins' win since the spin that gave them (not that spin's), paid as the last ends;
//   POST /ID/wheel       {requestGUID}: the wheel a paid spin started (see MachineConfiguration.WheelForIcons);
//   POST /ID/wheelSpin   the same, where the machine asks its wheel so (see MachineConfiguration.WheelSectors);
//   POST /ID/selectFreeSpinMode {freeSpinsModeId, requestGUID}: the mode of the free spins a paid spin won (see
//                         MachineConfiguration.FreeSpinsModeSelection): {Route: {Next}, FreeSpinSelectionReward: {FreeSpinsModeId, FreeSpinsWon}},
//                         the mode asked and the free spins left;
//   POST /ID/miniGame    {choice, requestGUID}: the mini game a paid spin opened (one that shows MiniGameForIcons or
//                         more of the configuration's MiniGameIcon: its next route is miniGame), whatever the choice:
//                         {Route: {Next}, Rewards: {freeSpin: {Count}}, OrbMode}, the configuration's FreeSpinsWon free spins
//                         of the kind its spin told (OrbMode: where the machine has orbs, the kind of the bowls they filled);
//                         a free spin of a kind played on two fields (TwoFieldOrbModes) deals a second field beside the first
//                         (ten reels; the first field's lines pay); a free spin's icons of the jackpots' wheel win their jackpots
//                         (PersonalJackpot: see MachineConfiguration.WheelIcons), paid in its AccumulatedWin.
// A spin answers {GameField: {Reels}, Combinations: {Payload, ReelCount}, WinInfo: {WinAmount},
// WinType: {WinType} (by the bet, the total bet), Route: {Next}, Bet (its value, or {Value, Mode} where the machine reads that form), UserBalance,
// AwardZone ({LineIndex, ReelIndex, Size} where the machine has one: drawn at each paid or free spin, a re-spin's the last one, the start the last one; a re-spin's
// AwardZoneCheckpoints tell it as their one step, {Checkpoints: [{AwardZone, CollectLocations}]}, collecting its cash icons (see
// MachineConfiguration.AwardZoneCashIcons), as 417's re-spins move to it; a re-spin's Combinations' ReSpinReTrigger:
// see MachineConfiguration.ExtraReSpinIcon), ReSpins, WayCountsInfo,
// FreeSpinWon ({Amount}: the free spins the spin won, where it won some), CollectedWinSum (the win of the re-spins a free spin gave, with its
// sticky icons', while they play: the free spins' AccumulatedWin takes it as they end),
// ChestRewards (see MachineConfiguration.ChestKinds), FreeSpins ({CurrentFreeSpinAmount, TotalFreeSpinAmount}, from the answer that gives them on) and a free spin's
// AccumulatedWin ({Value}, the free spins' win so far; a re-spin's outside free spins the re-spins', as 414's and 442's read it), a re-spin's
// ReSpinAccumulatedWin ({Value}, the re-spins' win so far, as 417's, 424's, 451's and 455's read it), the spin's that gives re-spins
// RespinsWon ({Rewards: [{ModeId, Amount}]}: their mode and count, as 417's, 442's and 451's spins read them), the re-spins' RespinMode ({Id})
// and chips (ScatValues: see MachineConfiguration.ReSpinsChips), a paid spin's InstantWin (see
// MachineConfiguration.InstantWinIcon), its progressions' ProgressUpdate (see MachineConfiguration.ProgressCheckPoints), where the machine has orbs its OrbMode and the bowls' and
// multiplier's Milestones ({NAME: {Total}}) and MilestonesUpdate ({NAME: {Added, Total}}), where the machine has belt awards the
// belts' coin prizes its scatters won (BeltAwards: see MachineConfiguration.BeltAwards), where the machine has frames and coins a paid
// spin's frames by bet, coins and their awards (FramesByBetInfo, also told by the start, CoinIconReplacement, CoinsAward: see
// MachineConfiguration.FrameIcon)}; the field is row by row, as
// the classic routes' view (the machines' route providers turn it reel by reel); the payload's keys are "lineIndex:win"
// (the line's id as the classic routes number it, 0 for the scatters) and its positions
// "line,reel" (the icon's row and reel); the scatters that give free spins are in
// FreeSpinTrigger (a payload that holds nothing left out, null); WayCountsInfo (start and spin) tells each reel's icons count (all its rows, as the
// megaways machines read their reels' heights). ReSpins is the re-spins' counter as the machines read it,
// {Counters: [{Id, CurrentAmount, TotalAmount}]} (those left and won), from the spin that gives them to the last one;
// null otherwise. A request's GUID sent again gets the same answer and plays nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed partial class GameServer
    {
        private void MapMaas(WebApplication app)
        {
            app.MapPost("/{id:int}/bets", c => WriteJson(c.Response, MaasBets(Configuration(GameId(c)), State(GameId(c)))));
            app.MapPost("/{id:int}/startGame", MaasStartGame);
            app.MapPost("/{id:int}/spin", c => MaasSpin(c, false));
            app.MapPost("/{id:int}/freeSpin", c => MaasSpin(c, true));
            app.MapPost("/{id:int}/reSpin", c => MaasSpin(c, false, true));
            app.MapPost("/{id:int}/miniGame", MaasMiniGame);
            app.MapPost("/{id:int}/wheel", MaasWheel);
            app.MapPost("/{id:int}/wheelSpin", MaasWheel);
            app.MapPost("/{id:int}/selectFreeSpinMode", MaasSelectFreeSpinMode);
        }

        private static JObject MaasBets(MachineConfiguration configuration, MachineState state)
        {
            return new JObject
            {
                ["Bets"] = new JObject(configuration.Bets.Select((bet, i) => new JProperty(bet.ToString(), MaasBet(bet)))),
                ["LastBet"] = state.LastBet > 0 ? state.LastBet : configuration.Bets[0],
                ["HigherMaxBet"] = false,
                ["OriginalMaxBet"] = configuration.Bets.Max()
            };
        }

        private static JObject MaasBet(long value) => new JObject { ["Value"] = value, ["Mode"] = "Regular" };

        /// <summary>The MAAS spins asked as fast spins (their request's trackingData tells IsFastSpin true).</summary>
        public int FastSpins { get; private set; }

        private Task MaasStartGame(HttpContext context)
        {
            var configuration = Configuration(GameId(context));
            var state = State(GameId(context));
            lock (_lock)
            {
                var balance = new JObject { ["BalanceInCoins"] = _balance };
                var start = new JObject
                {
                    ["GameField"] = new JObject { ["Reels"] = state.LastSpin?["viewReels"] ?? View(configuration, configuration.Reels.Select(_ => 0).ToArray()) },
                    ["UserStatus"] = balance,
                    ["UserBalance"] = balance,
                    ["Bets"] = MaasBets(configuration, state),
                    ["Bet"] = MaasBet(state.LastBet > 0 ? state.LastBet : configuration.Bets[0]),
                    ["Route"] = new JObject { ["Next"] = MiniGameOpen(state) ? "miniGame" : WheelOpen(state) ? state.MaasAnswer["Route"]["Next"] : NextRoute(state) },
                    // The wheel a paid spin started, not yet played (450's and 421's starts recover it).
                    ["WheelsStatus"] = WheelOpen(state) ? new JObject { ["Wheels"] = new JArray(Wheel(configuration)) } : null,
                    ["WayCountsInfo"] = WayCounts(configuration),
                    // The scatter's paytable, in the form the machine reads (409's and 424's start: wrapped; 417's, 450's: the list):
                    // its icon and its top prize (none: the stand-in pays scatters nothing), and the re-spins' sticky scatters' values.
                    ["ScatIcons"] = configuration.ScatIconsPayTable ? new JObject { ["ScatIcons"] = ScatIcons(configuration) } : ScatIcons(configuration),
                    // The wheel's jackpots' multipliers (see MachineConfiguration.WheelJackpots), else none (the machines that read them get an empty list).
                    ["Jackpots"] = new JObject { ["JackpotsInfo"] = new JArray(configuration.WheelJackpots.Select(jackpot => new JObject { ["JackpotId"] = jackpot.Key, ["Multiplier"] = jackpot.Value })) },
                    // The jackpots' wheel's icons (451's start reads its sectors' list: see MachineConfiguration.WheelIcons).
                    ["JackpotWheel"] = new JArray(configuration.WheelIcons.Select((icon, id) => new JObject { ["Id"] = id, ["JackpotId"] = icon.Value.Jackpot,
                        ["IconId"] = icon.Key, ["MultiplierId"] = icon.Value.Multiplier })),
                    ["AwardZone"] = state.MaasAnswer?["AwardZone"] ?? AwardZone(configuration),
                    // The frames by bet (see MachineConfiguration.FrameIcon).
                    ["FramesByBetInfo"] = configuration.FrameIcon != 0 ? FramesByBet(configuration, state) : null,
                    ["BeltsConfig"] = configuration.BeltPrizes > 0 ? new JObject { ["BgBelt"] = Belt(configuration), ["FsBelt"] = Belt(configuration),
                        ["SfsBelt"] = Belt(configuration) } : null,
                    ["BgBeltsByBet"] = BeltsByBet(configuration, state),
                    // The orbs' kind while its mini game or free spins are in play, the bowls' milestones and their steps (one an orb).
                    ["OrbMode"] = configuration.OrbIcons.Count > 0 ? MiniGameOpen(state) || state.FreeSpinsLeft > 0 ? state.OrbMode : 0 : null,
                    ["Milestones"] = configuration.OrbIcons.Count > 0 ? Milestones(configuration, state, _ => 0)["Milestones"] : configuration.StartProgressions ? new JObject() : null,
                    // The progress by bet under way (see MachineConfiguration.ProgressByBet).
                    ["Progressions"] = configuration.ProgressByBet ? new JObject { ["Items"] = new JArray(state.ProgressByBet.Select(bet => ProgressItem(bet.Key, bet.Value))) } : null,
                    ["ProgressState"] = configuration.StartProgressState.Count > 0 ? new JObject { ["Items"] = new JObject(configuration.StartProgressState.Select(
                        progress => new JProperty(progress.Key, new JObject { ["PassedCheckPoints"] = new JArray(progress.Value) }))) } : null,
                    ["MilestonesConfiguration"] = configuration.OrbIcons.Count > 0 ? new JObject(configuration.OrbIcons.Values.Distinct().Select(bowl =>
                        new JProperty(bowl, new JArray(Enumerable.Range(1, configuration.OrbsToFill).Select(orbs => new JObject { ["Target"] = orbs })))))
                        : configuration.MilestoneSteps.Count > 0 ? new JObject(configuration.MilestoneSteps.Select(steps =>
                            new JProperty(steps.Key, new JArray(steps.Value.Select(target => new JObject { ["Target"] = target }))))) : null
                };
                // The re-spins or free spins under way as the last answer told them (their counters, the re-spins' mode, chests and
                // multipliers, the free spins' win so far and that of the re-spins a free spin gave), which the machine recovers.
                foreach (var key in new[] { "ReSpins", "RespinMode", "ChestRewards", "Multipliers", "FreeSpins", "AccumulatedWin", "CollectedWinSum", "BoostFeature", "ScatValues" })
                {
                    if ((state.ReSpinsLeft > 0 || state.FreeSpinsLeft > 0) && state.MaasAnswer?[key] is { Type: not JTokenType.Null } told)
                        start[key] = told;
                }
                start["Respins"] = start["ReSpins"]?.DeepClone();
                if (state.ReSpinsLeft > 0 && configuration.ReSpinsNewStickyIcons)
                    start["PreviousStickyIcons"] = new JObject { ["Replacements"] = new JObject(state.HeldIcons.OrderBy(held => held.Key).Select(held => new JProperty(
                        $"x_{held.Key % configuration.Reels.Count}_{held.Key / configuration.Reels.Count}", new JObject { ["toIcon"] = held.Value }))) };
                return WriteJson(context.Response, start);
            }
        }

        /// <summary>A bet's progress as the answers tell it.</summary>
        private static JObject ProgressItem(long bet, (int Value, int Size) progress) =>
            new JObject { ["BetValue"] = bet, ["Value"] = progress.Value, ["Size"] = progress.Size };

        /// <summary>An award zone of the configuration's size at a corner drawn on the field (none where the machine has none).</summary>
        private JObject AwardZone(MachineConfiguration configuration) => configuration.AwardZoneSize > 0 ? new JObject
        {
            ["LineIndex"] = _random.Next(configuration.Rows - configuration.AwardZoneSize + 1),
            ["ReelIndex"] = _random.Next(configuration.Reels.Count - configuration.AwardZoneSize + 1),
            ["Size"] = configuration.AwardZoneSize
        } : null;

        /// <summary>The base game's belt's progress by bet (see MachineConfiguration.BeltProgress).</summary>
        private static JObject BeltsByBet(MachineConfiguration configuration, MachineState state) => configuration.BeltProgress ? new JObject
        {
            ["BeltsProgress"] = new JArray(state.BeltSpins.Select(bet => new JObject { ["Bet"] = bet.Key, ["CurrentPosition"] = bet.Value % configuration.BeltPrizes + 1 }))
        } : null;

        /// <summary>A prize belt: its coin prizes at positions 1 on, each position's multiple of the line bet.</summary>
        private static JArray Belt(MachineConfiguration configuration) => new JArray(Enumerable.Range(1, configuration.BeltPrizes)
            .Select(position => new JObject { ["PrizeType"] = "Coins", ["Multiplier"] = position, ["Position"] = position }));

        /// <summary>
        /// A paid or free spin's frames and coins (see MachineConfiguration.FrameIcon): its coins on frames spread over the frames joined to
        /// them, each cell's coin drawn and paid in its win; its frame icons frame their cells. Told: the frames with the coins' still, which
        /// a paid spin's coins then take, the coins and their awards by the frames' levels; a free spin's frames as it began and left them.
        /// </summary>
        private JObject FramesAndCoins(MachineConfiguration configuration, MachineState state, JObject spin, bool free)
        {
            var reels = configuration.Reels.Count;
            string Position(int cell) => $"{cell / reels},{cell % reels}";
            int Icon(int cell) => (int)spin["viewReels"][cell / reels][cell % reels];
            var frames = free ? state.FreeSpinsFrames : state.Frames.TryGetValue(state.LastBet, out var held) ? held : state.Frames[state.LastBet] = new Dictionary<int, int>();
            var initial = FramesInfo(configuration, frames);
            var reached = frames.Keys.Where(cell => Icon(cell) == configuration.CoinIcon).OrderBy(cell => cell).ToList();
            for (var i = 0; i < reached.Count; i++)
                reached.AddRange(frames.Keys.Where(cell => !reached.Contains(cell) && Math.Abs(cell / reels - reached[i] / reels) + Math.Abs(cell % reels - reached[i] % reels) == 1).ToList());
            var coins = reached.ToDictionary(cell => cell, _ => configuration.CoinValues.Keys.ElementAt(_random.Next(configuration.CoinValues.Count)));
            foreach (var cell in Enumerable.Range(0, reels * configuration.Rows).Where(cell => Icon(cell) == configuration.FrameIcon))
                frames[cell] = frames.GetValueOrDefault(cell) + 1;
            var win = reached.Sum(cell => configuration.CoinValues[coins[cell]] * state.LastBet * frames[cell]);
            spin["winAmount"] = (long)spin["winAmount"] + win;
            _balance += win;
            state.FreeSpinsAmount += free ? win : 0;
            var told = new JObject
            {
                ["FramesByBetInfo"] = FramesByBet(configuration, state),
                ["FramesFreeSpins"] = free ? new JObject { ["Initial"] = new JObject { ["FramesInfo"] = initial },
                    ["Update"] = new JObject { ["FramesInfo"] = FramesInfo(configuration, frames) } } : null,
                ["CoinIconReplacement"] = reached.Count > 0 ? new JArray(reached.OrderBy(cell => cell).Select(cell => new JObject { ["Position"] = Position(cell),
                    ["Replacement"] = new JObject { ["From"] = Icon(cell), ["To"] = coins[cell] } })) : null,
                ["CoinsAward"] = reached.Count > 0 ? new JArray(reached.GroupBy(cell => frames[cell]).OrderBy(level => level.Key).Select(level => new JObject
                    { ["Multiplier"] = level.Key, ["Positions"] = new JArray(level.OrderBy(cell => cell).Select(Position)) })) : null
            };
            foreach (var cell in free ? new List<int>() : reached)
                frames.Remove(cell);
            return told;
        }

        /// <summary>The frames by bet (see MachineConfiguration.FrameIcon).</summary>
        private static JArray FramesByBet(MachineConfiguration configuration, MachineState state) => new JArray(state.Frames.Where(bet => bet.Value.Count > 0)
            .Select(bet => new JObject { ["Bet"] = bet.Key, ["FramesInfo"] = FramesInfo(configuration, bet.Value) }));

        /// <summary>Frames, each at its cell ("line,reel") with its level.</summary>
        private static JArray FramesInfo(MachineConfiguration configuration, Dictionary<int, int> frames) => new JArray(frames.OrderBy(frame => frame.Key)
            .Select(frame => new JObject { ["Position"] = $"{frame.Key / configuration.Reels.Count},{frame.Key % configuration.Reels.Count}", ["Level"] = frame.Value }));

        /// <summary>The belts' coin prizes over a spin's scatters' reels (see MachineConfiguration.BeltAwards), paid in its win.</summary>
        private JArray BeltAwards(MachineConfiguration configuration, MachineState state, JObject spin, bool free)
        {
            // (a paid spin moves the belt at its bet, see MachineConfiguration.BeltProgress)
            if (configuration.BeltProgress && !free)
                state.BeltSpins[state.LastBet] = state.BeltSpins.GetValueOrDefault(state.LastBet) + 1;
            if (!configuration.BeltAwards)
                return null;
            var progress = free ? 0 : state.BeltSpins.GetValueOrDefault(state.LastBet);
            var positions = spin["viewReels"].SelectMany(row => row.Select((icon, reel) => (icon: (int)icon, position: (reel + progress) % configuration.BeltPrizes + 1)))
                .Where(cell => cell.icon == configuration.ScatterIcon).Select(cell => cell.position).ToList();
            var win = positions.Sum(position => position * state.LastBet);
            spin["winAmount"] = (long)spin["winAmount"] + win;
            _balance += win;
            state.FreeSpinsAmount += free ? win : 0;
            return new JArray(positions.Distinct().OrderBy(position => position)
                .Select(position => new JObject { ["PrizeType"] = "Coins", ["Multiplier"] = position, ["Position"] = position }));
        }

        private static JArray ScatIcons(MachineConfiguration configuration) => new JArray(new JObject { ["IconId"] = configuration.ScatterIcon,
            ["Value"] = configuration.Prizes.TryGetValue(configuration.ScatterIcon, out var prizes) ? prizes.Max() : 0 }, configuration.ReSpinsStickyIcons
            .Where(icon => icon.Value > 0).Concat(configuration.CoinValues).Concat(configuration.AwardZoneCashIcons).Select(icon => new JObject { ["IconId"] = icon.Key, ["Value"] = icon.Value }));

        /// <summary>The re-spins' sticky icons held that carry values (see MachineConfiguration.ReSpinsIconValues), cell by cell.</summary>
        private static IEnumerable<(int Cell, string Type, int Value)> HeldValues(MachineConfiguration configuration, MachineState state) => state.HeldIcons
            .Where(held => configuration.ReSpinsIconValues.ContainsKey(held.Value)).OrderBy(held => held.Key)
            .Select(held => (held.Key, configuration.ReSpinsIconValues[held.Value].Type, configuration.ReSpinsIconValues[held.Value].Value));

        /// <summary>What the held values of a type gather, on a first amount.</summary>
        private static int Gathered(MachineConfiguration configuration, MachineState state, string type, int first) =>
            first + HeldValues(configuration, state).Where(held => held.Type == type).Sum(held => held.Value);

        /// <summary>The grids the re-spins play on (see MachineConfiguration.TwoGridReSpinsModes).</summary>
        private static int Grids(MachineConfiguration configuration) => configuration.TwoGridReSpinsModes.Contains(configuration.ReSpinsMode) ? 2 : 1;

        /// <summary>A re-spins' chest held on its cell (of its grid, see HoldStickyIcons), as ChestRewards tells it.</summary>
        private static JObject Chest(MachineConfiguration configuration, MachineState state, int cell) => new JObject
        {
            ["Position"] = Position(configuration, cell),
            ["ChestType"] = configuration.ChestKinds[state.HeldIcons[cell]],
            ["Reward"] = state.HeldRewards[cell]
        };

        /// <summary>A cell of the re-spins' grids (see HoldStickyIcons) as the answers tell it: "line,reel" on the view.</summary>
        private static string Position(MachineConfiguration configuration, int cell) => $"{cell % (configuration.Reels.Count * configuration.Rows) / configuration.Reels.Count},"
            + $"{cell / (configuration.Reels.Count * configuration.Rows) * configuration.Reels.Count + cell % configuration.Reels.Count}";

        private static JObject WayCounts(MachineConfiguration configuration) => new JObject
        {
            ["IconsCountByReelPosition"] = new JObject(configuration.Reels.Select((_, reel) => new JProperty(reel.ToString(), configuration.Rows)))
        };

        private static string NextRoute(MachineState state) => state.ReSpinsLeft > 0 ? "reSpin" : state.FreeSpinsLeft > 0 ? "freeSpin" : "spin";

        /// <summary>Whether the last answer opened the mini game (its next route), not yet played.</summary>
        private static bool MiniGameOpen(MachineState state) => (string)state.MaasAnswer?["Route"]?["Next"] == "miniGame";

        private async Task MaasMiniGame(HttpContext context)
        {
            var configuration = Configuration(GameId(context));
            var state = State(GameId(context));
            var guid = (string)(await ReadJson(context.Request))["requestGUID"];
            JObject answer = null;
            lock (_lock)
            {
                if (guid != null && guid == state.MaasRequestGuid)
                {
                    answer = state.MaasAnswer;
                }
                else if (MiniGameOpen(state))
                {
                    state.FreeSpinsLeft += configuration.FreeSpinsWon;
                    state.FreeSpinsTotal = configuration.FreeSpinsWon;
                    state.FreeSpinsAmount = 0;
                    // The free spins of the full bowls' kind, which empty them, their multiplier from 1.
                    foreach (var bowl in state.Orbs.Keys.Where(bowl => state.Orbs[bowl] >= configuration.OrbsToFill).ToList())
                        state.Orbs[bowl] = 0;
                    state.Multiplier = 1;
                    answer = new JObject
                    {
                        ["Route"] = new JObject { ["Next"] = NextRoute(state) },
                        ["Rewards"] = new JObject { ["freeSpin"] = new JObject { ["Count"] = configuration.FreeSpinsWon } },
                        ["OrbMode"] = state.OrbMode
                    };
                    state.MaasRequestGuid = guid;
                    state.MaasAnswer = answer;
                }
            }

            await WriteJson(context.Response, answer ?? new JObject { ["error"] = "no mini game to play" }, answer == null ? 400 : 200);
        }

        /// <summary>Whether the last answer asks the mode of the free spins it won (its next route), not yet chosen.</summary>
        private static bool ModeSelectionOpen(MachineState state) => (string)state.MaasAnswer?["Route"]?["Next"] == "selectFreeSpinMode";

        private async Task MaasSelectFreeSpinMode(HttpContext context)
        {
            var state = State(GameId(context));
            var request = await ReadJson(context.Request);
            var guid = (string)request["requestGUID"];
            JObject answer = null;
            lock (_lock)
            {
                if (guid != null && guid == state.MaasRequestGuid)
                {
                    answer = state.MaasAnswer;
                }
                else if (ModeSelectionOpen(state))
                {
                    answer = new JObject
                    {
                        ["Route"] = new JObject { ["Next"] = NextRoute(state) },
                        ["FreeSpinSelectionReward"] = new JObject { ["FreeSpinsModeId"] = (int?)request["freeSpinsModeId"] ?? 0, ["FreeSpinsWon"] = state.FreeSpinsLeft }
                    };
                    state.MaasRequestGuid = guid;
                    state.MaasAnswer = answer;
                }
            }

            await WriteJson(context.Response, answer ?? new JObject { ["error"] = "no free spins' mode to choose" }, answer == null ? 400 : 200);
        }

        /// <summary>Whether the last answer started the wheel (its next route), not yet played.</summary>
        private static bool WheelOpen(MachineState state) => (string)state.MaasAnswer?["Route"]?["Next"] is "wheel" or "wheelSpin";

        /// <summary>The wheel: its coin wedges, then its free spins' and its jackpots' (see MachineConfiguration.WheelCoins, WheelFreeSpins, WheelJackpots).</summary>
        private static JObject Wheel(MachineConfiguration configuration) => new JObject
        {
            ["WheelName"] = "wheel",
            ["CurrentCounter"] = 0,
            ["TotalCounter"] = 0,
            ["Wedges"] = new JArray(configuration.WheelCoins.Select(coins => ("COIN", coins)).Concat(configuration.WheelFreeSpins.Select(wedge => (wedge.Key, wedge.Value)))
                .Concat(configuration.WheelJackpots.Select(jackpot => ("JACKPOT", jackpot.Key)))
                .Select((prize, id) => new JObject { ["WedgeId"] = id, ["Prize"] = new JObject { ["PrizeType"] = prize.Item1, ["Value"] = prize.Item2 } }))
        };

        private async Task MaasWheel(HttpContext context)
        {
            var configuration = Configuration(GameId(context));
            var state = State(GameId(context));
            var guid = (string)(await ReadJson(context.Request))["requestGUID"];
            JObject answer = null;
            lock (_lock)
            {
                if (guid != null && guid == state.MaasRequestGuid)
                {
                    answer = state.MaasAnswer;
                }
                else if (WheelOpen(state))
                {
                    // (a wheel played again after a coin wedge that spins again: WheelCoinsSpinAgain; its coins so far in its accumulated win)
                    var again = state.MaasAnswer["PlayedWheel"] != null ? state.WheelSpinsAgain : 0;
                    var others = configuration.WheelFreeSpins.Count + configuration.WheelJackpots.Count;
                    var wedge = again < configuration.WheelCoinsSpinAgain ? _random.Next(configuration.WheelCoins.Count)
                        : again > 0 && others > 0 ? configuration.WheelCoins.Count + _random.Next(others) : _random.Next(configuration.WheelCoins.Count + others);
                    state.WheelSpinsAgain = again < configuration.WheelCoinsSpinAgain ? again + 1 : 0;
                    var win = wedge < configuration.WheelCoins.Count ? configuration.WheelCoins[wedge] * state.LastBet : 0;
                    var accumulated = (again > 0 ? (long)state.MaasAnswer["AccumulatedWin"]["Value"] : 0) + win;
                    // (a free spins' wedge begins them; a jackpot's pays its multiplier times the bet)
                    var freeSpins = configuration.WheelFreeSpins.Values.ElementAtOrDefault(wedge - configuration.WheelCoins.Count);
                    var jackpot = configuration.WheelJackpots.Values.ElementAtOrDefault(wedge - configuration.WheelCoins.Count - configuration.WheelFreeSpins.Count) * state.LastBet;
                    if (freeSpins > 0)
                        (state.FreeSpinsLeft, state.FreeSpinsTotal, state.FreeSpinsAmount) = (freeSpins, freeSpins, 0);
                    _balance += win + jackpot;
                    answer = new JObject
                    {
                        ["PlayedWheel"] = new JObject { ["Wheel"] = Wheel(configuration), ["WonWedgeId"] = wedge, ["SelectionId"] = 0 },
                        ["WinInfo"] = new JObject { ["WinAmount"] = win + jackpot },
                        ["AccumulatedWin"] = new JObject { ["Value"] = accumulated },
                        ["WheelAccumulatedWin"] = new JObject { ["Value"] = accumulated },
                        ["WinType"] = new JObject { ["WinType"] = WinType(win, state.LastBet) },
                        ["Route"] = new JObject { ["Next"] = state.WheelSpinsAgain > 0 ? "wheel" : NextRoute(state) },
                        ["FreeSpinWon"] = freeSpins > 0 ? new JObject { ["Amount"] = freeSpins } : null,
                        ["FreeSpins"] = freeSpins > 0 ? new JObject { ["CurrentFreeSpinAmount"] = freeSpins, ["TotalFreeSpinAmount"] = freeSpins } : null,
                        ["UserBalance"] = new JObject { ["BalanceInCoins"] = _balance }
                    };
                    // (its stop as the machine's wheel reads it where it names its sectors, on the field that started it)
                    if (configuration.WheelSectors.Count > 0)
                        (answer["Wheel"], answer["GameField"]) = (new JObject { ["SectorIndex"] = wedge, ["SectorType"] = configuration.WheelSectors[wedge],
                            ["WinAmount"] = win + jackpot }, new JObject { ["Reels"] = state.LastSpin?["viewReels"] });
                    state.MaasRequestGuid = guid;
                    state.MaasAnswer = answer;
                }
            }

            await WriteJson(context.Response, answer ?? new JObject { ["error"] = "no wheel to play" }, answer == null ? 400 : 200);
        }

        private async Task MaasSpin(HttpContext context, bool free, bool reSpin = false)
        {
            var machineId = GameId(context);
            var configuration = Configuration(machineId);
            var state = State(machineId);
            var request = await ReadJson(context.Request);
            var guid = (string)request["requestGUID"];
            JObject answer;
            string error = null;
            lock (_lock)
            {
                if (guid != null && guid == state.MaasRequestGuid)
                {
                    answer = state.MaasAnswer;
                }
                else
                {
                    var token = (string)request["betToken"];
                    var betId = free || reSpin ? configuration.Bets.IndexOf(state.LastBet) : Enumerable.Range(0, configuration.Bets.Count).FirstOrDefault(i => configuration.Bets[i].ToString() == token, -1);
                    // (a MAAS machine's bet is its total bet: its start tells one line; it is played on each of the configuration's lines)
                    var cost = free || reSpin || betId < 0 ? 0 : configuration.Bets[betId];
                    answer = null;
                    if (MiniGameOpen(state) || WheelOpen(state) || ModeSelectionOpen(state))
                    {
                        error = WheelOpen(state) ? "the wheel to play first" : MiniGameOpen(state) ? "the mini game to play first" : "the free spins' mode to choose first";
                    }
                    else if (reSpin != state.ReSpinsLeft > 0)
                    {
                        error = reSpin ? "no re-spins to play" : "re-spins to play first";
                    }
                    else if (!reSpin && free != state.FreeSpinsLeft > 0)
                    {
                        error = free ? "no free spins to play" : "free spins to play first";
                    }
                    else if (betId < 0 || cost > _balance)
                    {
                        error = betId < 0 ? "unknown bet token" : "not enough coins";
                    }
                    else
                    {
                        _balance -= cost;
                        FastSpins += (bool?)request["trackingData"]?["IsFastSpin"] == true ? 1 : 0;
                        var (freeSpinsLeft, freeSpinsTotal, freeSpinsAmount) = (state.FreeSpinsLeft, state.FreeSpinsTotal, state.FreeSpinsAmount);
                        var spin = Play(configuration, state, !free && !reSpin && configuration.ScatteredRandomWilds ? "Wild" : null, betId, configuration.Bets[betId],
                            configuration.Lines.Count, 1, free);
                        // (a paid spin's random feature that turns its cells, see MachineConfiguration.FullReelWilds: its low icons' lines paid as replaced)
                        var drawn = free || reSpin ? null : configuration.Reels.Select((_, reel) => spin["viewReels"].Select(row => (int)row[reel]).ToList()).ToList();
                        var randomFeature = drawn == null ? 0 : configuration.FullReelWilds && drawn.Any(strip => strip.Contains(configuration.WildIcon)) ? 1
                            : configuration.ScatteredRandomWilds && spin["wildPositions"].Any() ? 3
                            : configuration.LowIconsReplacement != 0 && drawn.Any(strip => strip.Any(configuration.LowIcons.Contains)) ? 5 : 0;
                        if (randomFeature == 5)
                        {
                            var replaced = LineWins(configuration, drawn.ConvertAll(strip => strip.ConvertAll(icon => configuration.LowIcons.Contains(icon) ? configuration.LowIconsReplacement : icon)),
                                configuration.Lines.Count, configuration.Bets[betId], out var replacedWin);
                            spin["winLines"] = new JArray(replaced.Concat(spin["winLines"].Where(line => (int)line["lineId"] == 0)));
                            (_balance, spin["winAmount"]) = (_balance + replacedWin - (long)spin["winAmount"], replacedWin);
                        }
                        if (free && configuration.TwoFieldOrbModes.Contains(state.OrbMode))
                        {
                            SecondField(configuration, spin, configuration.Reels);
                        }
                        else if (reSpin && Grids(configuration) == 2)
                        {
                            // (the second grid drawn from the re-spins' strips, its sticky icons standing on their cells again)
                            SecondField(configuration, spin, configuration.ReSpinsReels.Count > 0 ? configuration.ReSpinsReels : configuration.Reels);
                            var (reels, cells) = (configuration.Reels.Count, configuration.Reels.Count * configuration.Rows);
                            foreach (var held in state.HeldIcons.Where(held => held.Key >= cells))
                                spin["viewReels"][held.Key % cells / reels][reels + held.Key % reels] = held.Value;
                        }

                        var lineWin = (long)spin["winAmount"];
                        var heldBefore = reSpin ? state.HeldIcons.Keys.ToList() : new List<int>();
                        long socialJackpot = 0;
                        // (a re-spin's extra re-spin icons in its award zone, see MachineConfiguration.ExtraReSpinIcon, and its cash icons
                        // collected there, see MachineConfiguration.AwardZoneCashIcons)
                        var zone = reSpin ? state.MaasAnswer?["AwardZone"] as JObject : null;
                        var zoneCells = zone == null ? new List<(int line, int reel, int icon)>() : Enumerable.Range((int)zone["LineIndex"], (int)zone["Size"])
                            .SelectMany(line => Enumerable.Range((int)zone["ReelIndex"], (int)zone["Size"]).Select(reel => (line, reel, icon: (int)spin["viewReels"][line][reel]))).ToList();
                        var extraReSpins = zoneCells.Where(cell => configuration.ExtraReSpinIcon != 0 && cell.icon == configuration.ExtraReSpinIcon)
                            .Select(cell => $"{cell.line},{cell.reel}").ToList();
                        var cashCells = zoneCells.Where(cell => configuration.AwardZoneCashIcons.ContainsKey(cell.icon)).ToList();
                        var cashWin = cashCells.Sum(cell => configuration.AwardZoneCashIcons[cell.icon] * state.LastBet / 100);
                        (spin["winAmount"], _balance) = ((long)spin["winAmount"] + cashWin, _balance + cashWin);
                        if (reSpin)
                        {
                            state.ReSpinsLeft += extraReSpins.Count - 1;
                            state.ReSpinsTotal += extraReSpins.Count;
                            HoldStickyIcons(configuration, state, spin, true);
                            if (state.ReSpinsLeft == 0)
                                PayChips(configuration, state, spin);
                            state.ReSpinsAmount += (long)spin["winAmount"];
                            // (the last one's social jackpot, see MachineConfiguration.ReSpinsSocialJackpot)
                            socialJackpot = state.ReSpinsLeft > 0 ? 0 : configuration.ReSpinsSocialJackpot * state.LastBet;
                            state.ReSpinsAmount += socialJackpot;
                            // (the re-spins' win paid as the last ends, which tells it all)
                            _balance += (state.ReSpinsLeft > 0 ? 0 : state.ReSpinsAmount) - (long)spin["winAmount"];
                        }
                        else if ((!free || configuration.FreeSpinsReSpins) && spin["viewReels"].SelectMany(row => row).Count(icon => (int)icon == configuration.ReSpinsIcon) >= configuration.ReSpinsForIcons)
                        {
                            state.ReSpinsLeft = state.ReSpinsTotal = configuration.ReSpinsWon;
                            state.ReSpinsAmount = 0;
                            state.HeldIcons.Clear();
                            state.HeldRewards.Clear();
                            state.Chips.Clear();
                            state.Multipliers = new Dictionary<int, int>(configuration.ReSpinsMultipliers);
                            HoldStickyIcons(configuration, state, spin, false);
                        }
                        else
                        {
                            state.ReSpinsTotal = 0;
                        }

                        // (A free spin's re-spins keep its free spins; their wins, the giving free spin's sticky icons' first, are told
                        // collected beside the free spins' win, which takes them as they end.)
                        if (reSpin && freeSpinsTotal > 0)
                        {
                            state.FreeSpinsTotal = freeSpinsTotal;
                            state.FreeSpinsCollected += (long)spin["winAmount"];
                            (state.FreeSpinsAmount, state.FreeSpinsCollected) = state.ReSpinsLeft > 0 ? (freeSpinsAmount, state.FreeSpinsCollected)
                                : (freeSpinsAmount + state.FreeSpinsCollected, 0);
                        }
                        else if (free)
                        {
                            state.FreeSpinsCollected = (long)spin["winAmount"] - lineWin;
                        }

                        var freeAnswer = free || reSpin && state.FreeSpinsTotal > 0;
                        // (re-spins that gather free spins begin them as the last ends, their multiplier the free spins'; told in
                        // FreeSpins, not won as a scatter's FreeSpinWon; a free spin's add them to those left, the free spins kept)
                        if (reSpin && state.ReSpinsLeft == 0 && configuration.ReSpinsIconValues.Count > 0 && freeSpinsTotal > 0)
                        {
                            state.FreeSpinsLeft = freeSpinsLeft += Gathered(configuration, state, "FreeSpins", 0);
                            state.FreeSpinsTotal += Gathered(configuration, state, "FreeSpins", 0);
                        }
                        else if (reSpin && state.ReSpinsLeft == 0 && configuration.ReSpinsIconValues.Count > 0)
                        {
                            state.FreeSpinsLeft = state.FreeSpinsTotal = freeSpinsLeft = Gathered(configuration, state, "FreeSpins", 0);
                            (state.FreeSpinsAmount, state.FreeSpinsMultiplier) = (0, Gathered(configuration, state, "Multiplier", 1));
                        }

                        var beltAwards = BeltAwards(configuration, state, spin, free);
                        // (a paid spin begins the free spins' frames again)
                        if (!free && !reSpin)
                            state.FreeSpinsFrames.Clear();
                        var coins = !reSpin && configuration.FrameIcon != 0 ? FramesAndCoins(configuration, state, spin, free) : null;
                        // (a paid spin's double paying symbol's lines paid twice, see MachineConfiguration.DoublePayIcon)
                        var doubled = !free && !reSpin && configuration.DoublePayIcon != 0 ? spin["winLines"].Where(line => (int)line["lineId"] > 0
                            && (int)spin["viewReels"][(int)line["icons"][0] / configuration.Reels.Count][(int)line["icons"][0] % configuration.Reels.Count] == configuration.DoublePayIcon).ToList() : null;
                        foreach (var line in doubled ?? new List<JToken>())
                        {
                            (spin["winAmount"], line["winAmount"]) = ((long)spin["winAmount"] + (long)line["winAmount"], 2 * (long)line["winAmount"]);
                            _balance += (long)line["winAmount"] / 2;
                        }
                        // (a paid spin's instant win, see MachineConfiguration.InstantWinIcon)
                        var instantWin = !free && !reSpin && spin["viewReels"].SelectMany(row => row).Count(icon => (int)icon == configuration.InstantWinIcon)
                            >= configuration.InstantWinForIcons ? configuration.InstantWinPrize * state.LastBet : 0;
                        spin["winAmount"] = (long)spin["winAmount"] + instantWin;
                        _balance += instantWin;
                        answer = MaasSpinAnswer(configuration, spin, state, reSpin ? state.MaasAnswer?["AwardZone"] : AwardZone(configuration), freeAnswer);
                        if (instantWin > 0)
                            answer["InstantWin"] = instantWin;
                        answer["BeltAwards"] = beltAwards;
                        answer["BgBeltsByBet"] = BeltsByBet(configuration, state);
                        foreach (var told in coins ?? new JObject())
                            answer[told.Key] = told.Value;
                        if (randomFeature != 0)
                            answer["RandomFeature"]["FeatureId"] = randomFeature;
                        if (randomFeature == 3)
                            answer["WildsReplacement"] = new JObject { ["WildsPositions"] = new JArray(spin["wildPositions"]
                                .Select(cell => $"x_{(int)cell % configuration.Reels.Count}_{(int)cell / configuration.Reels.Count}")) };
                        if (randomFeature == 5)
                            answer["LowToHighIconReplacement"] = new JObject { ["ToIconId"] = configuration.LowIconsReplacement };
                        if (doubled != null)
                            (answer["RandomFeature"]["FeatureId"], answer["DoublePaySymbol"]) = (2, new JObject { ["IconId"] = configuration.DoublePayIcon });
                        // (a re-spin tells the re-spins' win since the spin that gave them, as its ReSpinAccumulatedWin and, outside free
                        // spins, as their AccumulatedWin too; the spin that gives re-spins tells them won)
                        if (reSpin)
                        {
                            answer["WinInfo"]["WinAmount"] = state.ReSpinsAmount;
                            answer["AccumulatedWin"] ??= new JObject { ["Value"] = state.ReSpinsAmount };
                            answer["ReSpinAccumulatedWin"] = new JObject { ["Value"] = state.ReSpinsAmount };
                            if (socialJackpot > 0)
                                answer["SocialJackpot"] = new JObject { ["SocialJackpots"] = new JArray(new JObject { ["JackpotId"] = "social", ["JackpotWin"] = socialJackpot }) };
                            if (answer["AwardZone"] is JObject awardZone)
                                answer["AwardZoneCheckpoints"] = new JObject { ["Checkpoints"] = new JArray(new JObject { ["AwardZone"] = awardZone.DeepClone(), ["CollectLocations"] = new JArray(cashCells.Select(cell => $"{cell.line},{cell.reel}")) }) };
                            if (extraReSpins.Count > 0)
                                answer["Combinations"]["Payload"]["ReSpinReTrigger"] = new JObject { ["0:0"] = new JArray(extraReSpins) };
                        }
                        else if (state.ReSpinsLeft > 0)
                        {
                            answer["RespinsWon"] = new JObject { ["Rewards"] = new JArray(new JObject { ["ModeId"] = configuration.ReSpinsMode, ["Amount"] = state.ReSpinsLeft }) };
                        }
                        if (state.ReSpinsTotal > 0 && (configuration.ReSpinsIconValues.Count > 0 || configuration.ReSpinsNewStickyIcons))
                            answer["NewStickyIcons"] = new JObject { ["Positions"] = new JArray(state.HeldIcons.Keys.Except(heldBefore).Order().Select(cell => Position(configuration, cell))) };
                        // (the re-spins' credit icons' values, see MachineConfiguration.ReSpinsCreditValues)
                        if (state.ReSpinsTotal > 0 && configuration.ReSpinsCreditValues.Count > 0)
                        {
                            JArray Credits(IEnumerable<int> cells) => new JArray(cells.Where(cell => configuration.ReSpinsCreditValues.ContainsKey(state.HeldIcons[cell])).Order()
                                .Select(cell => new JObject { ["Value"] = configuration.ReSpinsCreditValues[state.HeldIcons[cell]],
                                    ["Position"] = $"c_{cell % configuration.Reels.Count}_{cell % (configuration.Reels.Count * configuration.Rows) / configuration.Reels.Count}" }));
                            (answer["InitialIconValues"], answer["IconValues"]) = (Credits(state.HeldIcons.Keys.Except(heldBefore)), Credits(state.HeldIcons.Keys));
                        }
                        // (the re-spins' boost, see MachineConfiguration.ReSpinsBoostMultiplier)
                        if (state.ReSpinsTotal > 0 && configuration.ReSpinsBoostMultiplier > 0)
                            answer["BoostFeature"] = new JObject { ["Multipliers"] = new JArray(state.HeldIcons.Keys.Order().Select(cell => new JObject
                            {
                                ["Position"] = $"m_{cell % configuration.Reels.Count}_{cell % (configuration.Reels.Count * configuration.Rows) / configuration.Reels.Count}",
                                ["Value"] = configuration.ReSpinsBoostMultiplier
                            })) };
                        if (state.ReSpinsTotal > 0 && configuration.ReSpinsIconValues.Count > 0)
                        {
                            answer["IconValues"] = new JArray(HeldValues(configuration, state).Select(held => new JObject { ["Type"] = held.Type, ["Value"] = held.Value,
                                ["Position"] = Position(configuration, held.Cell) }));
                            answer["FsFeatureData"] = new JObject { ["FsAmount"] = Gathered(configuration, state, "FreeSpins", 0), ["Multiplier"] = Gathered(configuration, state, "Multiplier", 1) };
                        }

                        // (the free spins the spin won, where it won some)
                        var freeSpinsWon = state.FreeSpinsLeft - freeSpinsLeft + (free ? 1 : 0);
                        answer["FreeSpinWon"] = freeSpinsWon > 0 ? new JObject { ["Amount"] = freeSpinsWon } : null;
                        if (configuration.FreeSpinsReSpins)
                            answer["CollectedWinSum"] = state.FreeSpinsCollected;
                        if (!free && !reSpin && configuration.FreeSpinsModeSelection && freeSpinsWon > 0)
                        {
                            answer["Route"]["Next"] = "selectFreeSpinMode";
                        }
                        if (!free && !reSpin && spin["viewReels"].SelectMany(row => row).Count(icon => (int)icon == configuration.MiniGameIcon) >= configuration.MiniGameForIcons)
                        {
                            answer["Route"]["Next"] = "miniGame";
                        }
                        if (!free && !reSpin && spin["viewReels"].SelectMany(row => row).Count(icon => (int)icon == configuration.WheelIcon) >= configuration.WheelForIcons)
                        {
                            answer["Route"]["Next"] = configuration.WheelSectors.Count > 0 ? "wheelSpin" : "wheel";
                            answer["InitializedWheel"] = new JObject { ["Wheel"] = Wheel(configuration) };
                        }
                        if (!free && !reSpin && configuration.SpinMilestones.Count > 0)
                        {
                            answer["Milestones"] = new JObject(configuration.SpinMilestones.Select(milestone => new JProperty(milestone.Key, new JObject { ["Total"] = milestone.Value })));
                        }

                        if (configuration.OrbIcons.Count > 0)
                        {
                            Orbs(configuration, state, answer, spin["viewReels"].SelectMany(row => row).Select(icon => (int)icon).ToList(), free, reSpin);
                        }

                        // (its wild progress by bet, see MachineConfiguration.ProgressByBet)
                        var length = (int?)request["activeProgression"] ?? 0;
                        if (configuration.ProgressByBet && !free && !reSpin && (length > 0 || state.ProgressByBet.ContainsKey(configuration.Bets[betId])))
                        {
                            var bet = configuration.Bets[betId];
                            // (a progress under way keeps its length)
                            var (made, size) = state.ProgressByBet.GetValueOrDefault(bet, (0, length));
                            var progress = made + 1;
                            state.ProgressByBet[bet] = (progress, made > 0 ? size : length);
                            answer["Progressions"] = new JObject { ["Items"] = new JArray(ProgressItem(bet, state.ProgressByBet[bet])) };
                            if (progress >= state.ProgressByBet[bet].Size)
                            {
                                state.ProgressByBet.Remove(bet);
                                answer["MysteryIconReplacement"] = new JObject { ["Replacements"] = new JObject(configuration.Reels.Select((_, reel) =>
                                    new JProperty($"0,{reel}", new JObject { ["FromIcon"] = spin["viewReels"][0][reel], ["ToIcon"] = configuration.WildIcon }))) };
                            }
                        }

                        // (its progressions' checkpoints, see MachineConfiguration.ProgressCheckPoints)
                        if (configuration.ProgressCheckPoints.Count > 0)
                        {
                            var icons = spin["viewReels"].SelectMany(row => row).Count(icon => (int)icon == configuration.ProgressIcon);
                            answer["ProgressUpdate"] = new JObject { ["Items"] = new JObject(configuration.ProgressCheckPoints.Select(progress =>
                            {
                                var before = state.ProgressCounts.GetValueOrDefault(progress.Key, configuration.StartProgressState.GetValueOrDefault(progress.Key)?.LastOrDefault() ?? 0);
                                var after = state.ProgressCounts[progress.Key] = before + icons;
                                return new JProperty(progress.Key, new JObject { ["CheckPointsDelta"] = new JArray(progress.Value.Where(point => point > before && point <= after)),
                                    ["CheckPointsTotal"] = new JArray(progress.Value.Where(point => point <= after)) });
                            })) };
                        }

                        if (free && configuration.WheelIcons.Count > 0)
                        {
                            WheelJackpots(configuration, state, answer, spin["viewReels"]);
                        }

                        state.MaasRequestGuid = guid;
                        state.MaasAnswer = answer;
                    }
                }
            }

            await WriteJson(context.Response, answer ?? new JObject { ["error"] = error }, answer == null ? 400 : 200);
        }

        /// <summary>
        /// The re-spins' sticky icons that the spin giving them or a re-spin lands (see MachineConfiguration.ReSpinsStickyIcons), held
        /// on their cells with their rewards: the giving spin's scatters pay their values, a re-spin's chests what they collect, in
        /// its win.
        /// </summary>
        private void HoldStickyIcons(MachineConfiguration configuration, MachineState state, JObject spin, bool reSpin)
        {
            // (each grid's cells, row by row, the second grid's after the first's; a view of one grid shows it on both)
            var (reels, cells, width) = (configuration.Reels.Count, configuration.Reels.Count * configuration.Rows, spin["viewReels"][0].Count());
            int Icon(int cell) => (int)spin["viewReels"][cell % cells / reels][(cell / cells * reels + cell % reels) % width];
            var landed = Enumerable.Range(0, cells * Grids(configuration)).Where(cell => !state.HeldIcons.ContainsKey(cell)
                && configuration.ReSpinsStickyIcons.ContainsKey(Icon(cell))).ToList();
            foreach (var cell in landed)
            {
                state.HeldIcons[cell] = Icon(cell);
                state.HeldRewards[cell] = configuration.ReSpinsStickyIcons[state.HeldIcons[cell]] * state.LastBet;
                // (a chip takes its icon's next prizes, see MachineConfiguration.ReSpinsChips)
                if (configuration.ReSpinsChips.TryGetValue(state.HeldIcons[cell], out var prizes))
                    state.Chips[cell] = prizes[state.Chips.Count % prizes.Count];
            }

            string Kind(int cell) => configuration.ChestKinds.GetValueOrDefault(state.HeldIcons[cell]);
            state.ChestsOnSpin = reSpin ? landed.Where(cell => Kind(cell) != null).OrderBy(cell => Kind(cell) == "BROWN" ? 0 : Kind(cell) == "WHITE" ? 2 : 1)
                .ThenBy(cell => cell).ToList() : new List<int>();
            foreach (var chest in state.ChestsOnSpin)
            {
                state.HeldRewards[chest] = state.HeldIcons.Keys.Where(cell => cell != chest && (Kind(cell) == null || Kind(chest) != "BROWN")
                    && (Kind(chest) == "WHITE" || cell / cells == chest / cells)).Sum(cell => state.HeldRewards[cell])
                    * (state.Multipliers.Remove(chest, out var multiplier) ? multiplier : 1);
            }

            var win = (reSpin ? state.ChestsOnSpin : landed).Sum(cell => state.HeldRewards[cell]);
            spin["winAmount"] = (long)spin["winAmount"] + win;
            _balance += win;
        }

        /// <summary>The chips held (see MachineConfiguration.ReSpinsChips) paid by the last re-spin, the sides its mode names, in its win.</summary>
        private void PayChips(MachineConfiguration configuration, MachineState state, JObject spin)
        {
            long Coins(long prize) => (configuration.WheelJackpots.TryGetValue((int)prize, out var jackpot) ? jackpot : prize) * state.LastBet;
            var win = state.Chips.Values.Sum(chip => (configuration.ReSpinsMode is 1 or 3 ? Coins(chip.Left) : 0) + (configuration.ReSpinsMode is 2 or 3 ? Coins(chip.Right) : 0));
            spin["winAmount"] = (long)spin["winAmount"] + win;
            _balance += win;
        }

        /// <summary>
        /// A spin's orbs (see MachineConfiguration.OrbIcons): a paid spin's fill their bowls, a free spin's multiplier icons raise
        /// the multiplier; told as the answer's milestones (those moved: Added) and the orbs' kind (OrbMode), a paid spin's that
        /// opens the mini game the full bowls' (-1 where no kind is theirs), the free spins' theirs.
        /// </summary>
        private static void Orbs(MachineConfiguration configuration, MachineState state, JObject answer, List<int> icons, bool free, bool reSpin)
        {
            var added = new Dictionary<string, int>();
            if (free)
            {
                added["multiplier"] = icons.Count(icon => icon == configuration.MultiplierIcon);
                state.Multiplier += added["multiplier"];
            }
            else if (!reSpin)
            {
                foreach (var bowl in configuration.OrbIcons.Values.Distinct())
                {
                    var orbs = state.Orbs.GetValueOrDefault(bowl);
                    added[bowl] = Math.Min(icons.Count(icon => configuration.OrbIcons.GetValueOrDefault(icon) == bowl), configuration.OrbsToFill - orbs);
                    state.Orbs[bowl] = orbs + added[bowl];
                }

                if ((string)answer["Route"]["Next"] == "miniGame")
                {
                    var full = state.Orbs.Keys.Where(bowl => state.Orbs[bowl] >= configuration.OrbsToFill).OrderBy(bowl => bowl).ToList();
                    state.OrbMode = configuration.OrbModes.FindIndex(mode => mode.OrderBy(bowl => bowl).SequenceEqual(full));
                }
            }

            answer["OrbMode"] = state.OrbMode;
            foreach (var milestones in Milestones(configuration, state, bowl => added.GetValueOrDefault(bowl)))
            {
                answer[milestones.Key] = milestones.Value;
            }
        }

        /// <summary>
        /// The jackpots that a free spin's wheel icons win (see MachineConfiguration.WheelIcons), row by row: told as its personal
        /// jackpots, paid times the free spins' multiplier in their win and the balance.
        /// </summary>
        private void WheelJackpots(MachineConfiguration configuration, MachineState state, JObject answer, JToken view)
        {
            var rewards = new JArray();
            foreach (var (icon, row, reel) in view.SelectMany((cells, row) => cells.Select((icon, reel) => ((int)icon, row, reel))))
            {
                if (!configuration.WheelIcons.TryGetValue(icon, out var sector))
                    continue;
                var amount = configuration.JackpotPrizes[sector.Jackpot] * state.LastBet * sector.Multiplier;
                rewards.Add(new JObject { ["Type"] = sector.Jackpot, ["Amount"] = amount, ["TriggerData"] = new JObject { ["IconLocation"] = new JObject { ["X"] = row, ["Y"] = reel } } });
                state.FreeSpinsAmount += amount * state.Multiplier;
                _balance += amount * state.Multiplier;
            }

            answer["PersonalJackpot"] = new JObject { ["RewardData"] = rewards };
            answer["AccumulatedWin"]["Value"] = state.FreeSpinsAmount;
            answer["UserBalance"]["BalanceInCoins"] = _balance;
        }

        /// <summary>
        /// A free spin (or re-spin) on two fields: a second field drawn from the strips, its reels after the first's (it pays nothing: the
        /// first field's lines pay, their cells numbered row by row over the two).
        /// </summary>
        private void SecondField(MachineConfiguration configuration, JObject spin, List<List<int>> strips)
        {
            var reels = configuration.Reels.Count;
            var view = strips.Select(strip => (strip, stop: _random.Next(strip.Count)))
                .Select(reel => Enumerable.Range(0, configuration.Rows).Select(row => reel.strip[(reel.stop + row) % reel.strip.Count]).ToList()).ToList();
            foreach (var line in spin["winLines"])
                line["icons"] = new JArray(line["icons"].Select(icon => (int)icon / reels * 2 * reels + (int)icon % reels));
            spin["viewReels"] = new JArray(spin["viewReels"].Select((row, index) => new JArray(row.Concat(view.Select(reel => (JToken)reel[index])))));
        }

        /// <summary>The bowls' and the multiplier's milestones: their totals (Milestones) and what the answer added (MilestonesUpdate).</summary>
        private static JObject Milestones(MachineConfiguration configuration, MachineState state, Func<string, int> added)
        {
            var totals = configuration.OrbIcons.Values.Distinct().ToDictionary(bowl => bowl, bowl => state.Orbs.GetValueOrDefault(bowl));
            totals["multiplier"] = state.Multiplier;
            return new JObject
            {
                ["Milestones"] = new JObject(totals.Select(total => new JProperty(total.Key, new JObject { ["Total"] = total.Value }))),
                ["MilestonesUpdate"] = new JObject(totals.Select(total => new JProperty(total.Key, new JObject { ["Added"] = added(total.Key), ["Total"] = total.Value })))
            };
        }

        private JObject MaasSpinAnswer(MachineConfiguration configuration, JObject spin, MachineState state, JToken awardZone, bool free)
        {
            var reels = spin["viewReels"][0].Count();
            // (A payload that holds nothing is left out, null.)
            JObject Payload(bool scatters) => spin["winLines"].Any(line => ((int)line["lineId"] == 0) == scatters)
                ? new JObject(spin["winLines"].Where(line => ((int)line["lineId"] == 0) == scatters)
                .Select(line => new JProperty($"{line["lineId"]}:{line["winAmount"]}",
                    new JArray(line["icons"].Select(icon => $"{(int)icon / reels},{(int)icon % reels}"))))) : null;
            var win = (long)spin["winAmount"];
            var answer = new JObject
            {
                ["GameField"] = new JObject { ["Reels"] = spin["viewReels"] },
                ["Combinations"] = new JObject
                {
                    ["Payload"] = new JObject { ["WinLines"] = Payload(false), ["FreeSpinTrigger"] = Payload(true) },
                    ["ReelCount"] = reels
                },
                ["WinInfo"] = new JObject { ["WinAmount"] = win },
                ["WinType"] = new JObject { ["WinType"] = WinType(win, state.LastBet) },
                ["Route"] = new JObject { ["Next"] = NextRoute(state) },
                ["Bet"] = configuration.TypedSpinBet ? MaasBet(state.LastBet) : state.LastBet,
                ["ReSpins"] = state.ReSpinsTotal > 0 ? new JObject { ["Counters"] = new JArray(Enumerable.Range(0, Grids(configuration)).Select(grid => new JObject
                    { ["Id"] = grid, ["CurrentAmount"] = state.ReSpinsLeft, ["TotalAmount"] = state.ReSpinsTotal })) } : null,
                // The re-spins' chests' rewards where the machine has chests (see MachineConfiguration.ChestKinds).
                ["ChestRewards"] = state.ReSpinsTotal > 0 && configuration.ChestKinds.Count > 0 ? new JObject
                {
                    ["Rewards"] = new JArray(configuration.ChestKinds.Values.Distinct().SelectMany(kind => Enumerable.Range(0, Grids(configuration))
                        .Select(grid => kind == "WHITE" && Grids(configuration) == 2 ? "GRID_2" : $"GRID_{grid}").Distinct()
                        .Select(grid => new JObject { ["ChestType"] = kind, ["Reward"] = state.ReSpinsAmount, ["GridId"] = grid }))),
                    ["CollectedChests"] = new JArray(state.HeldIcons.Keys.Where(cell => configuration.ChestKinds.ContainsKey(state.HeldIcons[cell])).OrderBy(cell => cell)
                        .Select(cell => Chest(configuration, state, cell))),
                    ["CollectedChestsOnSpin"] = new JArray(state.ChestsOnSpin.Select(cell => Chest(configuration, state, cell)))
                } : null,
                // The re-spins' multipliers not yet taken, where the machine has them (see MachineConfiguration.ReSpinsMultipliers).
                ["Multipliers"] = state.ReSpinsTotal > 0 && configuration.ReSpinsMultipliers.Count > 0 ? new JArray(state.Multipliers
                    .Select(multiplier => new JObject { ["Position"] = Position(configuration, multiplier.Key), ["Value"] = multiplier.Value })) : null,
                // No random feature (442's spin route reads the answer's: 0, none), but where set a paid spin's (see MachineConfiguration.DoublePayIcon, FullReelWilds).
                ["RandomFeature"] = new JObject { ["FeatureId"] = 0 },
                ["WayCountsInfo"] = WayCounts(configuration),
                ["AwardZone"] = awardZone,
                ["UserBalance"] = new JObject { ["BalanceInCoins"] = _balance }
            };
            // The re-spins' mode, where not 0, and their chips (see MachineConfiguration.ReSpinsChips).
            if (state.ReSpinsTotal > 0 && configuration.ReSpinsMode != 0)
            {
                answer["RespinMode"] = new JObject { ["Id"] = configuration.ReSpinsMode };
            }
            if (state.ReSpinsTotal > 0 && configuration.ReSpinsChips.Count > 0)
            {
                answer["ScatValues"] = new JObject(state.Chips.OrderBy(chip => chip.Key).Select(chip => new JProperty($"reel_{chip.Key % configuration.Reels.Count}_{chip.Key / configuration.Reels.Count}",
                    new JObject { ["left"] = chip.Value.Left, ["right"] = chip.Value.Right })));
            }
            // The free spins' counter while they run and after the last (those left and won), and a free spin's total win so far.
            if (state.FreeSpinsTotal > 0)
            {
                answer["FreeSpins"] = new JObject { ["CurrentFreeSpinAmount"] = state.FreeSpinsLeft, ["TotalFreeSpinAmount"] = state.FreeSpinsTotal };
            }
            if (free)
            {
                answer["AccumulatedWin"] = new JObject { ["Value"] = state.FreeSpinsAmount };
            }

            return answer;
        }
    }
}
