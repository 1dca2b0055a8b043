// Stand-in for the lobby and game server that the machines' game service (Slots.Common.Plugin.
// GameService) and the lobby's games info call. Every answer is made from the request and the
// machine's reel configuration (MachineConfiguration, the one the server holds for the machine):
//   GET  /lobby/games               the machines offered (games info);
//   POST /games/ID/start, /state    the start-game response: bets, lines, pay table, reel strips (row by row),
//                                    the last spin and the player's balance;
//   POST /games/ID/spin             {betId, betValue, linesCount, betMultiplier, cheat}: random
//                                    stops on the strips, line wins from the left by the pay table,
//                                    scatters anywhere give free spins (a free spin costs nothing) and,
//                                    where the machine has one (MachineConfiguration.ScatterGame), open
//                                    its scatter game (told as scatter);
//                                    a test build's cheat forces a line win, the scatters or a
//                                    bonus (also named as a win line), as a paid spin's three bonus
//                                    icons open it (MachineConfiguration.BonusIcon); a spin that opens the scatter
//                                    or bonus names the machine's mini game (minigameId); where its mini
//                                    game gives re-spins (MachineConfiguration.ScatterReSpins), the scatter
//                                    is a MINI_GAME's, tells them (reSpinCount) and the next spins are
//                                    those re-spins, free, each telling those left and the win since
//                                    the scatter's spin (each spin paying its own);
//                                    a win with a machine's cloning icon (MachineConfiguration.CloningIcon)
//                                    makes the next spin its re-spin: the same view with clones, free;
//                                    the Wild cheat's surprise wilds (also told as random wilds, or shown
//                                    as the spin's random wilds: randomWilds, a free spin's too), a free
//                                    spin's extra wilds (won where an icon shows, told in the free spins
//                                    after as extraIconsStatus), super
//                                    stacks, lock-it-link stacks and a win's random multiplier where the
//                                    machine's configuration has them; the Respin cheat's evaluation
//                                    goes on (proceedEvaluation: the next spin is free), or gives
//                                    random free spins where the machine has them (randomFreeSpins),
//                                    or begins the machine's re-spins (MachineConfiguration.CheatReSpins:
//                                    each tells the win since the cheat's spin, as a scatter's re-spins);
//                                    icons that fill a machine's progressive open its mini game
//                                    (MachineConfiguration.ProgressiveMiniGameId), named as a scatter
//                                    (unnamed where a progress panel asks for it: ProgressivePanelBonus);
//                                    enough of them win its jackpot (MachineConfiguration.JackpotIconsToWin);
//                                    a domino path beside it lays a domino a step (MachineConfiguration.Dominoes),
//                                    its steps stopping on a path's prize pay it (DominoPrizes);
//                                    a bonus names the room the server draws of the machine's bonus
//                                    rooms (bonusChoosenRoom), where it has them;
//                                    a machine's wheel of prizes (MachineConfiguration.WheelPrizes) moves on
//                                    with each paid spin, which wins the places of the reels that show its icon;
//                                    a machine's paid spins that earn experience (MachineConfiguration.EarnsExperience)
//                                    level the player up, their answers telling the rewards;
//   POST /games/ID/bonus            {selection, action}: the bonus or scatter game that the last
//                                    spin opened: its prizes (a bonus level's values, a scatter
//                                    game's possible wins) are random multiples of the last line
//                                    bet; action Start (or Play) tells it as it stands, any other
//                                    picks the selection's prize (or one the server draws, a
//                                    wheel's stop), told in a prize table where the machine's game
//                                    reads one, or a choice's free spins where the scatter game is a
//                                    choice of free spins (lastScatterChoose); after the machine's bonus picks
//                                    its state is Finished and it closes (a machine's two jackpot wheels
//                                    spin in turn: MachineConfiguration.JackpotWheel, 153's prize
//                                    wheels: PrizeWheel; a wheel's drawn sector that wins a
//                                    jackpot: WheelJackpot); /games/ID/bonus/cancel
//                                    drops it. With no bonus open, it throws the dice of a dance
//                                    board's chip that has a step (the selection names the chip),
//                                    or of a board game's token that has one: the field reached
//                                    collected (its card: coins, free spins or its bonus game's id); a dance
//                                    board's point of its wild reel, multiplier or special icons
//                                    gives re-spins, the spins asked next.
// A refused request (unknown bet, too few coins) is 400 with {error}. One player; the state lives
// in memory for the server's life.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed partial class GameServer : StandInServer
    {
        public const long StartingBalance = 1_000_000;

        private readonly int[] _machineIds;
        private readonly ConcurrentDictionary<int, MachineConfiguration> _configurations = new ConcurrentDictionary<int, MachineConfiguration>();
        private readonly ConcurrentDictionary<int, MachineState> _states = new ConcurrentDictionary<int, MachineState>();
        private readonly Random _random = new Random();
        private readonly object _lock = new object();
        private long _balance = StartingBalance;

        /// <summary>The experience each level asks for past the one before, and the coins it rewards (MachineConfiguration.EarnsExperience).</summary>
        private const long LevelExperience = 1000, LevelReward = 1000;

        /// <summary>The player's level and experience, which the paid spins of a machine that earns experience move on.</summary>
        private int _level = 1;
        private long _experience;

        private GameServer(int[] machineIds)
        {
            _machineIds = machineIds;
        }

        /// <summary>Offers the machines of these ids in the games info.</summary>
        public static async Task<GameServer> StartAsync(int port, params int[] machineIds)
        {
            var server = new GameServer(machineIds);
            await server.ListenAsync(port);
            return server;
        }

        public long Balance
        {
            get
            {
                lock (_lock)
                {
                    return _balance;
                }
            }
        }

        /// <summary>The reel configuration the server holds for the machine.</summary>
        public MachineConfiguration Configuration(int machineId) => _configurations.GetOrAdd(machineId, MachineConfiguration.For);

        protected override void Map(WebApplication app)
        {
            app.MapGet("/lobby/games", GamesInfo);
            app.MapPost("/games/{id:int}/start", c => StartGame(c, GameId(c)));
            app.MapPost("/games/{id:int}/state", c => StartGame(c, GameId(c)));
            app.MapPost("/games/{id:int}/spin", Spin);
            app.MapPost("/games/{id:int}/bonus", Bonus);
            MapMaas(app);
            app.MapPost("/games/{id:int}/bonus/cancel", c =>
            {
                var state = State(GameId(c));
                state.BonusOpen = false;
                state.BonusValues = null;
                return Task.CompletedTask;
            });
        }

        private static int GameId(HttpContext context) => int.Parse((string)context.GetRouteValue("id"));

        private MachineState State(int machineId) => _states.GetOrAdd(machineId, _ => new MachineState());

        /// <summary>The machines offered, each open from level 0: the program learns the player's level only from a
        /// machine's answers, so a new player's lobby opens them.</summary>
        private Task GamesInfo(HttpContext context)
        {
            return WriteJson(context.Response, new JObject
            {
                ["gameType"] = new JObject
                {
                    ["gameSubTypes"] = new JArray(_machineIds.Select(id => new JObject { ["gameSubTypeId"] = id, ["assetId"] = id, ["levelTypeId"] = 0 }))
                }
            });
        }

        private Task StartGame(HttpContext context, int machineId)
        {
            var configuration = Configuration(machineId);
            var state = State(machineId);
            lock (_lock)
            {
                // (a start refused, as a server that can't serve it answers: MachineConfiguration.StartsRefused)
                if (configuration.StartsRefused > 0)
                {
                    configuration.StartsRefused--;
                    return WriteJson(context.Response, new JObject { ["error"] = "unavailable" }, 503);
                }
                var bets = configuration.Bets.Select((bet, i) => Feature(i, bet, "Bet")).ToList();
                // (The game's last spin, its progressives told as the start's, with their jackpots' multipliers, where the machine has them.)
                var last = configuration.ProgressiveMultipliers.Count > 0 && state.LastSpin != null
                    ? new JObject(state.LastSpin) { ["progressiveStates"] = Progressives(configuration, state) } : state.LastSpin ?? new JObject
                {
                    ["viewReels"] = View(configuration, configuration.Reels.Select(_ => 0).ToArray()),
                    ["winLines"] = new JArray(),
                    ["linesCount"] = configuration.Lines.Count,
                    ["bet"] = bets[0],
                    ["betMultiplier"] = Feature(0, 1, "Multiplier"),
                    ["features"] = Features(configuration, state),
                    ["progressiveStates"] = Progressives(configuration, state)
                };
                // (A scatter that gave free spins alone left no scatter game open, which a start's scatter restores: its free spins left tell them.)
                last = (string)last["scatterType"] == "FREE_SPINS" ? new JObject(last) { ["scatter"] = false } : last;
                return WriteJson(context.Response, new JObject
                {
                    ["gameFeatures"] = new JArray(bets.Concat((configuration.LineLevels ?? new Dictionary<int, int> { [configuration.Lines.Count] = 0 })
                        .Select((line, i) => Feature(i, line.Key, "Line", line.Value)))),
                    ["typedBetValue"] = configuration.Bets[0],
                    ["linesCount"] = configuration.Lines.Count,
                    ["payTable"] = new JArray(configuration.Prizes.Select(p => new JObject
                    {
                        ["id"] = p.Key, ["name"] = "icon" + p.Key, ["prizes"] = new JArray(p.Value)
                    })),
                    ["reelsToSpin"] = JArray.FromObject(Enumerable.Range(0, configuration.Reels.Min(strip => strip.Count))
                        .Select(position => configuration.Reels.Select(strip => strip[position]))),
                    ["lastSpinResult"] = last,
                    // (A progressive's open mini game is no bonus game: the last spin names it.)
                    ["bonusGameCompleted"] = !state.BonusOpen || state.ProgressiveOpen,
                    ["bonusLevel"] = state.BonusOpen && !state.ProgressiveOpen ? 1 : 0,
                    ["needToRestoreReplayBonus"] = false,
                    ["userLevel"] = new JObject
                    {
                        ["Level"] = _level, ["PrevLevelExperience"] = (_level - 1) * LevelExperience, ["NextLevelExperience"] = _level * LevelExperience,
                        ["NextLevelReward"] = LevelReward
                    },
                    ["userStatus"] = UserStatus()
                });
            }
        }

        private async Task Spin(HttpContext context)
        {
            var machineId = GameId(context);
            var configuration = Configuration(machineId);
            var request = await ReadJson(context.Request);
            var betId = (int?)request["betId"] ?? -1;
            var betValue = (long?)request["betValue"] ?? 0;
            var linesCount = (int?)request["linesCount"] ?? configuration.Lines.Count;
            // The bet multiplier is the offered one that the request names by its id: this stand-in offers one, id 0, x1
            // (the value the machines send beside it is their line bet, not a multiplier).
            var multiplierId = (int?)(request["betMultiplier"] as JObject)?["betMultiplierId"] ?? 0;
            const int multiplier = 1;
            if (multiplierId != 0 || betId < 0 || betId >= configuration.Bets.Count || configuration.Bets[betId] != betValue || linesCount < 1 || linesCount > configuration.Lines.Count)
            {
                await WriteJson(context.Response, new JObject { ["error"] = "unknown bet or lines" }, 400);
                return;
            }

            var state = State(machineId);
            JObject result, rewards = null;
            lock (_lock)
            {
                var free = state.FreeSpinsLeft > 0;
                var reSpin = state.ReSpinsLeft > 0;
                var cost = free || reSpin || state.CloningWin != null || state.Proceeding ? 0 : betValue * linesCount * multiplier;
                if (cost > _balance)
                {
                    result = null;
                }
                else
                {
                    _balance -= cost;
                    // (the paid spins' total bets, which a domino path's prizes multiply on average)
                    state.BetsPaid += cost;
                    state.SpinsPaid += cost > 0 ? 1 : 0;
                    state.ReSpinsLeft -= reSpin ? 1 : 0;
                    result = state.CloningWin != null ? Clone(configuration, state, linesCount, free)
                        : Play(configuration, state, (string)request["cheat"], betId, betValue, linesCount, multiplier, free, reSpin);
                    rewards = configuration.EarnsExperience && cost > 0 ? EarnExperience(cost) : null;
                }
            }

            if (result == null)
            {
                await WriteJson(context.Response, new JObject { ["error"] = "not enough coins" }, 400);
                return;
            }

            var answer = new JObject
            {
                ["spinResult"] = result,
                ["winType"] = WinType((long)result["winAmount"], betValue * linesCount * multiplier),
                ["experienceMultiplier"] = 1,
                ["userStatus"] = UserStatus()
            };
            if (rewards != null)
                answer["rewards"] = rewards;
            await WriteJson(context.Response, answer);
        }

        /// <summary>A paid spin's total bet earned as experience: the rewards of the levels it reaches ({Level, Coins}, the coins credited), null where it reaches none.</summary>
        private JObject EarnExperience(long totalBet)
        {
            var level = _level;
            _experience += totalBet;
            while (_experience >= _level * LevelExperience)
                _level++;
            if (_level == level)
                return null;
            _balance += (_level - level) * LevelReward;
            return new JObject { ["Level"] = _level, ["Coins"] = (_level - level) * LevelReward };
        }

        private JObject Play(MachineConfiguration configuration, MachineState state, string cheat, int betId, long betValue, int linesCount, int multiplier, bool free,
            bool reSpinning = false)
        {
            var reels = configuration.Reels.Count;
            // (A MAAS machine's re-spins draw from their own strips where it has them.)
            var strips = state.ReSpinsLeft > 0 && configuration.ReSpinsReels.Count > 0 ? configuration.ReSpinsReels : configuration.Reels;
            var stops = strips.Select(strip => _random.Next(strip.Count)).ToArray();
            var view = strips.Select((strip, reel) => Enumerable.Range(0, configuration.Rows)
                .Select(row => strip[(stops[reel] + row) % strip.Count]).ToList()).ToList();
            if (cheat == "Line" || cheat == "NoLoss")
            {
                var icon = configuration.Prizes.Keys.Max();
                for (var reel = 0; reel < reels; reel++)
                {
                    view[reel][configuration.Lines[0][reel]] = icon;
                }
            }
            else if (cheat == "Scatter" || cheat == "FreeSpin" || free && configuration.FreeSpinsScattersAgain && state.FreeSpinsLeft == state.FreeSpinsTotal)
            {
                for (var reel = 0; reel < configuration.ScattersForFreeSpins; reel++)
                {
                    view[reel][0] = configuration.ScatterIcon;
                    view[reel][1] = cheat == "FreeSpin" && configuration.FreeSpinsIcon != 0 ? configuration.FreeSpinsIcon : view[reel][1];
                }
            }
            else if (cheat == "Respin" && configuration.LockItLinkIcon != 0)
            {
                for (var reel = 0; reel < configuration.LockItLinkIcons; reel++)
                {
                    view[reel][0] = configuration.LockItLinkIcon;
                }
            }

            // (A paid spin plays no board feature.)
            state.BoardFeature = reSpinning ? state.BoardFeature : -1;
            // A dance board's wild reel: its re-spin shows the wild down the drawn reel.
            if (reSpinning && state.WildReel is int wildReel)
            {
                view[wildReel] = Enumerable.Repeat(configuration.WildIcon, configuration.Rows).ToList();
            }

            // A dance board's re-spins of special icons: those landed stay, each other cell shows one (one time in two) or the blank.
            for (var cell = 0; reSpinning && state.SpecialCells != null && cell < reels * configuration.Rows; cell++)
            {
                var icon = state.SpecialCells.GetValueOrDefault(cell, _random.Next(2) == 0 ? configuration.SpecialIcons[_random.Next(configuration.SpecialIcons.Count)] : configuration.BlankIcon);
                view[cell % reels][cell / reels] = icon;
                if (icon != configuration.BlankIcon)
                {
                    state.SpecialCells[cell] = icon;
                }
            }

            state.ReSpinsLeft = reSpinning && state.SpecialCells?.Count == reels * configuration.Rows ? 0 : state.ReSpinsLeft;

            // The sticky wilds of the free spins or re-spins in play stand on their cells again.
            foreach (var cell in configuration.StickyWildIcon != 0 && (free || reSpinning) ? state.StickyCells : new List<int>())
            {
                view[cell % reels][cell / reels] = configuration.StickyWildIcon;
            }

            // A MAAS machine's free spins' giant icon covers its reels in the free spins and their re-spins.
            foreach (var reel in free || state.ReSpinsLeft > 0 && state.FreeSpinsTotal > 0 ? configuration.FreeSpinsGiantReels : new List<int>())
            {
                view[reel] = Enumerable.Repeat(view[configuration.FreeSpinsGiantReels[0]][0], configuration.Rows).ToList();
            }

            // A MAAS machine's re-spins' sticky icons stand on their cells again (but where lost, MachineConfiguration.ReSpinsStickyIconsLost).
            foreach (var held in (state.ReSpinsLeft > 0 && (configuration.ReSpinsStickyIconsLost <= 0 || configuration.ReSpinsStickyIconsLost-- <= 0) ? state.HeldIcons : new Dictionary<int, int>()).Where(held => held.Key < reels * configuration.Rows))
            {
                view[held.Key % reels][held.Key / reels] = held.Value;
            }

            // The Wild cheat's surprise wilds (or a free spin's random wilds): cells off the scatters and the sticky wilds, drawn at
            // random, that pay as the wild (the view is told as drawn, the machine turns them).
            var wilds = cheat == "Wild" || free && configuration.FreeSpinsRandomWilds > 0 ? Enumerable.Range(0, reels * configuration.Rows)
                .Where(cell => view[cell % reels][cell / reels] != configuration.ScatterIcon && !state.StickyCells.Contains(cell))
                .OrderBy(_ => _random.Next()).Take(cheat == "Wild" ? configuration.SurpriseWilds : configuration.FreeSpinsRandomWilds).ToList() : new List<int>();
            // A free spin's extra wilds: the cells that show ExtraWildIcon and those won so in the free spins before.
            var extraWilds = Enumerable.Range(0, reels * configuration.Rows).Where(cell => free && configuration.ExtraWildIcon != 0
                && (state.ExtraWildCells.Contains(cell) || view[cell % reels][cell / reels] == configuration.ExtraWildIcon)).ToList();
            var paidView = view.Select((strip, reel) => strip.Select((icon, row) => wilds.Contains(row * reels + reel) || extraWilds.Contains(row * reels + reel)
                ? configuration.WildIcon : icon).ToList()).ToList();
            // (Random wilds stand in the view told.)
            view = configuration.RandomWilds ? paidView : view;
            var lineBet = betValue * multiplier;
            var winLines = LineWins(configuration, paidView, linesCount, lineBet, out var win);
            var stacks = SuperStacks(configuration, view, winLines, ref win);
            var randomMultiplier = configuration.RandomMultiplier > 1 && win > 0 ? configuration.RandomMultiplier : 0;
            // (and a free spin pays its scatter choice's multiplier times)
            var times = Math.Max(1, randomMultiplier) * (free ? state.FreeSpinsMultiplier : 1);
            foreach (var line in times > 1 ? winLines : new JArray())
            {
                line["winAmount"] = (long)line["winAmount"] * times;
            }

            win *= times;
            // A dance board's multiplier: its re-spin's lines pay that many times.
            var boardMultiplier = reSpinning ? state.WinMultiplier : 0;
            foreach (var line in boardMultiplier > 0 ? winLines : new JArray())
            {
                line["winAmount"] = (long)line["winAmount"] * boardMultiplier;
            }

            win *= Math.Max(1, boardMultiplier);
            // (The special icons' last re-spin pays the highest tier they reach.)
            win += reSpinning && state.SpecialCells != null && state.ReSpinsLeft == 0 ? SpecialIconTiers(configuration, state, lineBet).LastOrDefault(tier => tier.Won).Prize : 0;
            var scatter = AddScatters(configuration, view, winLines);
            if (scatter && configuration.FreeSpinsScatter)
            {
                // (their line named a scatter's, as the older video slots read it)
                winLines[winLines.Count - 1]["scatter"] = true;
            }

            // The Bonus cheat, or a paid spin that shows enough of the machine's bonus icon, opens its bonus.
            var bonus = cheat == "Bonus" || !free && !reSpinning && configuration.BonusIcon != 0
                && view.Sum(strip => strip.Count(icon => icon == configuration.BonusIcon)) >= configuration.BonusForIcons;
            if (bonus)
            {
                // The bonus named as a win line too, as the older video slots read it.
                winLines.Add(new JObject { ["lineId"] = 0, ["icons"] = new JArray(), ["winAmount"] = 0, ["bonus"] = true });
            }

            // The cloning icon on its reel with a win: the magician's re-spin is the spin asked next.
            state.CloningWin = configuration.CloningIcon != 0 && winLines.Count > 0 && view[configuration.CloningReel].Contains(configuration.CloningIcon)
                ? win : null;
            state.LastView = view;
            state.LastLines = winLines;
            // The Respin cheat's answer tells its evaluation goes on: the round's next spin (free) is asked at once.
            state.Proceeding = cheat == "Respin" && configuration.LockItLinkIcon == 0 && configuration.RandomFreeSpins == 0 && configuration.CheatReSpins == 0;
            // (or begins the machine's re-spins, where it has them)
            state.ReSpinsLeft = cheat == "Respin" && configuration.CheatReSpins > 0 && !reSpinning ? configuration.CheatReSpins : state.ReSpinsLeft;
            var wheelFreeSpins = configuration.WheelPrizes.Count > 0 ? TurnWheel(configuration, state, view, !free && !reSpinning, betValue * linesCount * multiplier) : 0;
            var result = Result(configuration, state, view, winLines, win, 0, scatter, bonus, betId, betValue, linesCount, multiplier, free,
                cheat == "Respin" && configuration.RandomFreeSpins > 0, wheelFreeSpins);
            // The cells where the sticky wild stands stay for the free spins or re-spins that follow (none once they are over).
            state.StickyCells = Enumerable.Range(0, reels * configuration.Rows).Where(cell => configuration.StickyWildIcon != 0
                && (free || reSpinning || state.FreeSpinsLeft > 0 || state.ReSpinsLeft > 0 || configuration.StickyWildsInPaidSpins)
                && view[cell % reels][cell / reels] == configuration.StickyWildIcon).ToList();
            result["restoredIconsIndexes"] = state.StickyCells.Count > 0 ? new JArray(state.StickyCells) : null;
            result["wildPositions"] = new JArray(wilds);
            // (each cell's status in a free spin: won as a wild before, 2, or not; those won stay while free spins are left)
            result["extraIconsStatus"] = free && configuration.ExtraWildIcon != 0
                ? Rows(configuration, view.Select((strip, reel) => strip.Select((_, row) => state.ExtraWildCells.Contains(row * reels + reel) ? 2 : 0).ToList()).ToList()) : null;
            state.ExtraWildCells = state.FreeSpinsLeft > 0 ? extraWilds : new List<int>();
            result["randomWilds"] = configuration.RandomWilds && wilds.Count > 0;
            // (also as the spin's random wilds, where a machine reads them so: 55's, 236's)
            result["wildIconInfo"] = wilds.Count > 0 ? new JObject { ["wildIds"] = new JArray(wilds) } : null;
            result["superStacks"] = stacks;
            result["proceedEvaluation"] = state.Proceeding;
            result["randomEventMultiplier"] = randomMultiplier;
            result["activeGameZones"] = reSpinning && state.WildReel != null ? new JArray(state.WildReel) : result["activeGameZones"];
            result["restoredIconsIndexes"] = reSpinning && state.SpecialCells != null ? new JArray(state.SpecialCells.Keys.Order()) : result["restoredIconsIndexes"];
            // (The board's re-spins played, its wild reel, multiplier and special icons are over.)
            state.WildReel = reSpinning && state.ReSpinsLeft == 0 ? null : state.WildReel;
            state.WinMultiplier = reSpinning && state.ReSpinsLeft == 0 ? 0 : state.WinMultiplier;
            state.SpecialCells = reSpinning && state.ReSpinsLeft == 0 ? null : state.SpecialCells;
            // The lock-it-link icons shown, when enough: each a locked stack of its cell, paying a random multiple of the line bet.
            var links = Enumerable.Range(0, reels * configuration.Rows).Where(cell => configuration.LockItLinkIcon != 0 && view[cell % reels][cell / reels] == configuration.LockItLinkIcon).ToList();
            if (links.Count >= configuration.LockItLinkIcons)
            {
                ((JArray)result["features"]).Add(new JObject
                {
                    ["triggerType"] = "LOCK_IT_LINK",
                    ["values"] = new JArray(links.Select(cell => new JObject { ["positions"] = new JArray(cell), ["reward"] = _random.Next(1, 11) * lineBet }))
                });
            }

            return result;
        }

        /// <summary>
        /// The super stacks (where the machine has them): each reel that one paying icon fills and a win line crosses, its
        /// cells counted reel by reel; the lines through it pay its multiplier times.
        /// </summary>
        private static JArray SuperStacks(MachineConfiguration configuration, List<List<int>> view, JArray winLines, ref long win)
        {
            var reels = configuration.Reels.Count;
            var stacks = new JArray();
            for (var reel = 0; configuration.SuperStackMultiplier > 1 && reel < reels; reel++)
            {
                var cells = Enumerable.Range(0, configuration.Rows).Select(row => row * reels + reel).ToList();
                var lines = winLines.Where(line => line["icons"].Any(icon => cells.Contains((int)icon))).ToList();
                if (lines.Count == 0 || view[reel].Distinct().Count() > 1)
                {
                    continue;
                }

                stacks.Add(new JObject
                {
                    ["IconPositions"] = new JArray(Enumerable.Range(0, configuration.Rows).Select(row => reel * configuration.Rows + row)),
                    ["WinIcon"] = view[reel][0],
                    ["Multiplier"] = configuration.SuperStackMultiplier
                });
                foreach (var line in lines)
                {
                    win += (long)line["winAmount"] * (configuration.SuperStackMultiplier - 1);
                    line["winAmount"] = (long)line["winAmount"] * configuration.SuperStackMultiplier;
                }
            }

            return stacks;
        }

        /// <summary>
        /// The magician's re-spin of the last spin: its view with up to Clones cells (off the cloning reel and the last
        /// spin's wins, of other icons, no scatter), drawn at random, turned into copies of the first win line's icon, and
        /// the cloning icon shown as the magician; it pays the new view's line wins, of which the last spin paid its own.
        /// </summary>
        private JObject Clone(MachineConfiguration configuration, MachineState state, int linesCount, bool free)
        {
            var reels = configuration.Reels.Count;
            var view = state.LastView.Select(reel => reel.ToList()).ToList();
            var won = state.LastLines.SelectMany(line => line["icons"].Select(icon => (int)icon)).ToHashSet();
            var line = state.LastLines.FirstOrDefault(l => (int)l["lineId"] > 0);
            if (line != null)
            {
                var first = (int)line["icons"][0];
                var copy = view[first % reels][first / reels];
                var cells = Enumerable.Range(0, reels).Where(reel => reel != configuration.CloningReel)
                    .SelectMany(reel => Enumerable.Range(0, configuration.Rows).Select(row => (reel, row)))
                    .Where(cell => !won.Contains(cell.row * reels + cell.reel) && view[cell.reel][cell.row] != copy
                        && view[cell.reel][cell.row] != configuration.ScatterIcon)
                    .OrderBy(_ => _random.Next()).Take(configuration.Clones).ToList();
                foreach (var (reel, row) in cells)
                {
                    view[reel][row] = copy;
                }
            }

            var winLines = LineWins(configuration, view, linesCount, state.LastBet, out var win);
            var cloning = view[configuration.CloningReel];
            for (var row = 0; row < cloning.Count; row++)
            {
                cloning[row] = cloning[row] == configuration.CloningIcon ? configuration.CloningMagician : cloning[row];
            }

            var paid = state.CloningWin.Value;
            state.CloningWin = null;
            var bet = (JObject)state.LastSpin["bet"];
            return Result(configuration, state, view, winLines, win, paid, false, false, (int)bet["id"], (long)bet["value"], linesCount, 1, free);
        }

        /// <summary>
        /// The lines' wins from the left by the pay table (the scatter pays nothing on a line). A won line is told by its
        /// number from 1 (lineId), 0 being a scatter's or bonus's, on every answer, older and MAAS, as the machines' readers
        /// take it (the line model's line is lineId - 1; the MAAS payload's "lineIndex:win" keys the same number).
        /// </summary>
        private static JArray LineWins(MachineConfiguration configuration, List<List<int>> view, int linesCount, long lineBet, out long win)
        {
            var reels = configuration.Reels.Count;
            var winLines = new JArray();
            win = 0;
            for (var line = 0; line < linesCount; line++)
            {
                var rows = configuration.Lines[line];
                var first = view[0][rows[0]];
                var count = 1;
                while (count < reels && count < rows.Length && view[count][rows[count]] == first)
                {
                    count++;
                }

                if (first != configuration.ScatterIcon && configuration.Prizes.TryGetValue(first, out var prizes) && prizes[count - 1] > 0)
                {
                    var amount = prizes[count - 1] * lineBet;
                    win += amount;
                    winLines.Add(new JObject
                    {
                        ["lineId"] = line + 1,
                        ["icons"] = new JArray(Enumerable.Range(0, count).Select(reel => rows[reel] * reels + reel)),
                        ["winAmount"] = amount
                    });
                }
            }

            return winLines;
        }

        /// <summary>The scatters anywhere, named as a win line when there are enough for free spins.</summary>
        private static bool AddScatters(MachineConfiguration configuration, List<List<int>> view, JArray winLines)
        {
            var reels = configuration.Reels.Count;
            var scatters = Enumerable.Range(0, reels).SelectMany(reel => Enumerable.Range(0, configuration.Rows)
                .Where(row => view[reel][row] == configuration.ScatterIcon).Select(row => row * reels + reel)).ToList();
            var scatter = scatters.Count >= configuration.ScattersForFreeSpins;
            if (scatter)
            {
                winLines.Add(new JObject { ["lineId"] = 0, ["icons"] = new JArray(scatters), ["winAmount"] = 0 });
                if (configuration.ScatterPicks)
                {
                    winLines.Last()["scatter"] = true;
                }
            }

            // (The free spins' own icons, where the machine has them, their line a scatter's.)
            var freeSpinsIcons = Enumerable.Range(0, reels * configuration.Rows).Where(cell => configuration.FreeSpinsIcon != 0
                && view[cell % reels][cell / reels] == configuration.FreeSpinsIcon).ToList();
            if (freeSpinsIcons.Count >= configuration.ScattersForFreeSpins)
            {
                winLines.Add(new JObject { ["lineId"] = 0, ["icons"] = new JArray(freeSpinsIcons), ["winAmount"] = 0, ["scatter"] = true });
            }

            return scatter;
        }

        /// <summary>The spin's result as the client reads it; the free spins and the balance counted (less what is paid already).</summary>
        private JObject Result(MachineConfiguration configuration, MachineState state, List<List<int>> view, JArray winLines, long win,
            long paid, bool scatter, bool bonus, int betId, long betValue, int linesCount, int multiplier, bool free, bool randomFreeSpins = false, int wheelFreeSpins = 0)
        {
            var lineBet = betValue * multiplier;
            // (Where the free spins have their own icon, it wins them, not the scatters.)
            var freeSpinsWon = configuration.FreeSpinsIcon == 0 ? scatter
                : view.Sum(reel => reel.Count(icon => icon == configuration.FreeSpinsIcon)) >= configuration.ScattersForFreeSpins;
            if (free)
            {
                state.FreeSpinsLeft--;
                state.FreeSpinsAmount += win - paid;
            }
            else if (!freeSpinsWon && !randomFreeSpins && wheelFreeSpins == 0)
            {
                state.FreeSpinsTotal = 0;
                state.FreeSpinsAmount = 0;
                state.FreeSpinsMultiplier = 1;
            }

            // (Random free spins are told so while they last.)
            state.RandomFreeSpins = randomFreeSpins || free && state.RandomFreeSpins;
            // (and a wheel's free spins won)
            if (freeSpinsWon || randomFreeSpins || wheelFreeSpins > 0)
            {
                var won = wheelFreeSpins + (randomFreeSpins ? configuration.RandomFreeSpins : freeSpinsWon ? configuration.FreeSpinsWon : 0);
                state.FreeSpinsLeft += won;
                state.FreeSpinsTotal = (free ? state.FreeSpinsTotal : 0) + won;
                state.FreeSpinsAmount = free ? state.FreeSpinsAmount : 0;
            }

            _balance += win - paid;
            state.LastBet = lineBet;
            state.LastBetId = betId;
            // A dance board's chips whose icons the spin shows may step.
            state.ChipSteps.UnionWith(configuration.DanceBoardStepIcons.Select((icon, chip) => (icon, chip)).Where(c => view.Any(reel => reel.Contains(c.icon))).Select(c => c.chip));
            // A board game's dice on each of its cells gives its token a step.
            state.BoardStep |= configuration.BoardDiceIcon != 0 && configuration.BoardDiceCells.All(cell => view[cell.Reel][cell.Row] == configuration.BoardDiceIcon);
            // A board game's quests whose task the spin does are finished: their prize goes into their balance, their next task set.
            state.Quests = Quests(configuration, state).Select((quest, id) => QuestDone(configuration, view, quest.Task, id)
                ? (quest.Task % 3 + 1, quest.Balance + configuration.QuestPrize, true) : (quest.Task, quest.Balance, false)).ToList();
            var steps = view.Sum(reel => reel.Count(icon => configuration.ProgressiveIcons.Contains(icon)));
            // Icons that fill the progressive's bar open its mini game, where the machine has one.
            state.ProgressiveOpen = configuration.ProgressiveMiniGameId != 0 && state.Progress % configuration.ProgressiveSize + steps >= configuration.ProgressiveSize;
            state.Progress += steps;
            state.BarFull = steps > 0 && state.Progress % configuration.ProgressiveSize == 0;
            // (Enough of them win its jackpot: the total bet its multiplier's times and its prize pool.)
            state.JackpotWon = configuration.JackpotIconsToWin > 0 && !free && steps >= configuration.JackpotIconsToWin;
            _balance += state.JackpotWon ? (long)(lineBet * linesCount * JackpotMultiplier(configuration)) + BarSteps(configuration, state) * lineBet : 0;
            // A domino path's dominoes: one a step, drawn of the machine's set.
            state.DominoesLaid = configuration.Dominoes > 0 ? steps : 0;
            state.DominoPath.AddRange(Enumerable.Range(0, state.DominoesLaid).Select(_ => _random.Next(configuration.Dominoes)));
            // (Its steps stopping on a path's prize pay it: the average bet that many times, in whole coins.)
            _balance += steps > 0 && configuration.DominoPrizes.TryGetValue(BarSteps(configuration, state), out var dominoPrize)
                ? (long)(AverageBet(state) * dominoPrize) : 0;
            // (Scatters that open no scatter game of the machine only give their free spins, told as such where the machine reads them so.)
            var freeSpinsScatter = scatter && !configuration.ScatterGame && configuration.FreeSpinsScatter;
            var plainScatter = scatter && !configuration.ScatterGame && configuration.PlainFreeSpinsScatter;
            scatter &= configuration.ScatterGame;
            state.BonusOpen |= bonus || scatter || state.ProgressiveOpen;
            // A scatter whose mini game gives re-spins: the spins that follow are its re-spins.
            state.ReSpinsLeft = scatter && configuration.ScatterReSpins > 0 ? configuration.ScatterReSpins : state.ReSpinsLeft;
            // (Re-spins, a scatter's, the Respin cheat's or a dance board's, tell the win since the spin that began them, that
            // spin's own included where it told them, each spin paying its own: the last re-spin tells their whole win.)
            var reSpins = configuration.ScatterReSpins > 0 || configuration.CheatReSpins > 0 || configuration.DanceBoard.Count > 0;
            var told = reSpins ? win + state.ReSpinsAmount : win;
            state.ReSpinsAmount = reSpins ? state.ReSpinsLeft > 0 ? told : 0 : state.ReSpinsAmount;
            state.LastSpin = new JObject
            {
                ["viewReels"] = Rows(configuration, view),
                ["winLines"] = winLines,
                ["winAmount"] = told,
                ["linesCount"] = linesCount,
                ["bet"] = Feature(betId, betValue, "Bet"),
                ["betMultiplier"] = Feature(0, multiplier, "Multiplier"),
                ["features"] = Features(configuration, state),
                ["progressiveStates"] = Progressives(configuration, state, spin: true),
                ["freeSpins"] = state.FreeSpinsLeft,
                ["totalFreeSpins"] = state.FreeSpinsTotal,
                ["freeSpinsAmount"] = state.FreeSpinsAmount,
                ["freeSpinsMultiplier"] = state.FreeSpinsMultiplier,
                ["lastScatterChoose"] = state.ScatterChoice,
                ["scatter"] = scatter || freeSpinsScatter || plainScatter || state.ProgressiveOpen && !configuration.ProgressivePanelBonus || randomFreeSpins,
                ["randomFreeSpins"] = state.RandomFreeSpins,
                ["bonus"] = bonus,
                // (The room the server draws for the bonus, where the machine's bonus opens in rooms.)
                ["bonusChoosenRoom"] = bonus ? Room(configuration) : 0,
                // (A bonus lobby's rooms, where given: each its level, the progress that opens it and the player's, as 14's lobby reads them.)
                ["bonusLobbyInfo"] = bonus && configuration.BonusLobbyInfo.Count > 0 ? new JObject { ["bonusGameInfo"] = new JArray(configuration.BonusLobbyInfo.Select((room, id) =>
                    new JObject { ["id"] = id, ["availableFromlevel"] = room.Level, ["termToOpen"] = room.Term, ["userProgress"] = room.Progress })) } : null,
                ["minigameId"] = state.ProgressiveOpen ? configuration.ProgressiveMiniGameId : bonus || scatter ? configuration.MiniGameId : 0,
                ["minigamePoolSize"] = state.ProgressiveOpen ? configuration.ProgressiveSize * lineBet : 0,
                ["freeSpinModeId"] = (bonus || scatter) && configuration.MiniGameId != 0 ? -1 : free || state.FreeSpinsLeft > 0 ? configuration.FreeSpinModeId : 0,
                ["activeGameZones"] = (bonus || scatter) && configuration.MiniGameId != 0 ? new JArray(0) : null,
                ["scatterType"] = scatter && (configuration.ScatterReSpins > 0 || configuration.ScatterChoices.Count > 0) ? "MINI_GAME" : freeSpinsScatter ? "FREE_SPINS" : null,
                ["reSpinCount"] = reSpins ? state.ReSpinsLeft : 0,
                // (The stage: the progressive's bars filled so far, round the machine's stages.)
                ["gameStage"] = configuration.GameStages > 1 ? state.Progress / configuration.ProgressiveSize % configuration.GameStages : 0
            };
            return state.LastSpin;
        }

        private async Task Bonus(HttpContext context)
        {
            var configuration = Configuration(GameId(context));
            var state = State(GameId(context));
            var request = await ReadJson(context.Request);
            var selection = (int?)request["selection"] ?? 0;
            var action = (string)request["action"];
            JObject answer = null;
            lock (_lock)
            {
                if (!state.BonusOpen && configuration.DanceBoard.Count > 0 && state.ChipSteps.Remove(selection))
                {
                    // The chip's dice: it moves on, and the feature of the point it reaches starts (the bonus opens in its room: the board's
                    // feature, which the last spin does not tell as its bonus).
                    var steps = _random.Next(1, 7);
                    var point = state.ChipPositions[selection] = (state.ChipPositions.GetValueOrDefault(selection) + steps) % configuration.DanceBoard.Count;
                    var feature = configuration.DanceBoard[point];
                    state.BonusOpen = configuration.DanceBoardBonuses.Contains(feature);
                    state.BoardFeature = feature;
                    state.LastSpin["bonusChoosenRoom"] = state.BonusOpen ? Room(configuration) : 0;
                    // (A wild reel's or a multiplier's re-spin, or the special icons' re-spins, are the spins asked next: the state
                    // tells them, the wild reel's zone.)
                    state.WildReel = configuration.DanceBoardWildReels.Contains(feature) ? _random.Next(configuration.Reels.Count) : null;
                    state.WinMultiplier = configuration.DanceBoardMultipliers.Contains(feature)
                        ? configuration.DanceBoardWinMultipliers[_random.Next(configuration.DanceBoardWinMultipliers.Count)] : 0;
                    state.SpecialCells = configuration.DanceBoardReSpins.Contains(feature) ? new Dictionary<int, int>() : null;
                    state.ReSpinsLeft = state.WildReel != null || state.WinMultiplier > 0 ? 1 : state.SpecialCells != null ? configuration.DanceBoardReSpinsWon : state.ReSpinsLeft;
                    state.LastSpin["reSpinCount"] = state.ReSpinsLeft;
                    // (Its win then the re-spins' win so far, none: the spin's own was paid and told as it stopped.)
                    state.LastSpin["winAmount"] = state.ReSpinsLeft > 0 ? state.ReSpinsAmount : state.LastSpin["winAmount"];
                    state.LastSpin["activeGameZones"] = state.WildReel != null ? new JArray(state.WildReel) : state.LastSpin["activeGameZones"];
                    state.LastSpin["features"] = Features(configuration, state);
                    answer = new JObject { ["featureIds"] = new JArray(feature), ["choose"] = 0, ["characterSteps"] = steps, ["featureIdToStart"] = feature };
                }
                else if (!state.BonusOpen && state.BoardStep)
                {
                    // The board's dice: the token moves on and the field it reaches is collected (coins paid, its free spins given
                    // (the spins asked next), or its bonus game opens).
                    state.BoardStep = false;
                    state.BoardPosition = (state.BoardPosition + _random.Next(1, 7)) % configuration.Board.Count;
                    var (type, value) = configuration.Board[state.BoardPosition];
                    var coins = type == "COINS_MULTIPLIER" ? (long)(value * TotalBet(state)) : type == "QUEST" ? Quests(configuration, state)[(int)value].Balance * TotalBet(state) : 0;
                    if (type == "QUEST")
                        state.Quests[(int)value] = (state.Quests[(int)value].Task, 0, false);
                    var freeSpins = type == "FREE_SPINS" ? (int)value : 0;
                    _balance += coins;
                    state.FreeSpinsLeft += freeSpins;
                    state.FreeSpinsTotal = freeSpins > 0 ? freeSpins : state.FreeSpinsTotal;
                    state.BonusOpen = type == "BONUS_GAME";
                    state.LastSpin["features"] = Features(configuration, state);
                    answer = new JObject
                    {
                        ["itemId"] = selection, ["CardMessage"] = new JObject { ["CardId"] = state.BoardPosition + 1, ["PrizeType"] = type, ["PrizeValue"] = value },
                        ["collectWin"] = coins, ["bonusWin"] = state.BonusOpen, ["bonusGameId"] = state.BonusOpen ? (int)value : 0,
                        ["freeSpinsWin"] = freeSpins > 0, ["freeSpinsCount"] = freeSpins, ["userStatus"] = UserStatus()
                    };
                }
                else if (state.BonusOpen && configuration.JackpotWheel.Count > 0)
                {
                    answer = JackpotWheels(configuration, state, action);
                }
                else if (state.BonusOpen && configuration.Ladder.Count > 0)
                {
                    answer = Ladder(configuration, state, action, selection);
                }
                else if (state.BonusOpen && configuration.Stones.Count > 0)
                {
                    answer = Stones(configuration, state, action, selection);
                }
                else if (state.BonusOpen && configuration.SuspectsPicks > 0)
                {
                    answer = Suspects(configuration, state, action, selection);
                }
                else if (state.BonusOpen && configuration.PrizeWheel.Count > 0)
                {
                    answer = PrizeWheels(configuration, state, action);
                }
                else if (state.BonusOpen && configuration.BonusCollectItems.Count > 0)
                {
                    // A collect game: each pick reveals an item, drawn; the third of one ends it with that item's prize.
                    if (state.BonusValues == null)
                    {
                        state.BonusValues = BonusPrizes(configuration, state, configuration.BonusCollectItems.Count);
                        state.BonusPicksMade.Clear();
                        state.BonusAmount = 0;
                    }
                    var item = -1;
                    var finished = false;
                    if (action != "Start" && action != "Play")
                    {
                        item = _random.Next(configuration.BonusCollectItems.Count);
                        state.BonusPicksMade.Add((selection, item));
                        finished = state.BonusPicksMade.Count(pick => pick.Prize == item) == 3;
                    }
                    var freeSpins = finished ? configuration.BonusCollectItems[item] : 0;
                    var coins = finished && freeSpins == 0 ? state.BonusValues[item] : 0;
                    state.FreeSpinsLeft += freeSpins;
                    state.FreeSpinsTotal += freeSpins;
                    state.BonusAmount += coins;
                    _balance += coins;
                    answer = new JObject
                    {
                        ["userSelection"] = selection,
                        ["userChoices"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)),
                        ["icons"] = new JArray(state.BonusPicksMade.Select(pick => pick.Prize)),
                        ["values"] = new JArray(state.BonusValues),
                        ["additionalIcons"] = new JArray(configuration.BonusCollectItems),
                        ["levelAmount"] = Math.Max(0, item),
                        ["amount"] = freeSpins > 0 ? freeSpins : state.BonusAmount,
                        ["totalWin"] = state.BonusAmount,
                        ["totalbet"] = state.LastBet,
                        ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState
                    };
                    // (A restore's picks made before, as 35's reads them: the items revealed as RESTORE_ICONS, the picks as RESTORE_CHOISES, in turn.)
                    if (configuration.BonusPicksRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                        answer["additionalValues"] = new JObject { ["RESTORE_ICONS"] = new JArray(state.BonusPicksMade.Select(pick => pick.Prize)), ["RESTORE_CHOISES"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)) };
                    if (finished)
                    {
                        state.BonusOpen = false;
                        state.BonusValues = null;
                    }
                }
                else if (state.BonusOpen && (configuration.BonusFreeSpinsPrizes.Count > 0 || configuration.BonusJackpotTiers.Count > 0))
                {
                    // A pick of free spins prizes (or of jackpot tiers): each item holds one, drawn; the first revealed a third time is won.
                    var tiers = configuration.BonusJackpotTiers;
                    if (state.BonusValues == null)
                    {
                        var kinds = tiers.Count > 0 ? tiers.Count : configuration.BonusFreeSpinsPrizes.Count;
                        state.BonusValues = Enumerable.Range(0, configuration.BonusPrizes).Select(_ => (long)_random.Next(1, kinds + 1)).ToList();
                        state.BonusPicksMade.Clear();
                    }
                    long prize = 0;
                    int[] won = null;
                    long jackpot = 0;
                    if (action != "Start" && action != "Play")
                    {
                        prize = state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)];
                        state.BonusPicksMade.Add((selection, (int)prize));
                        var third = state.BonusPicksMade.Count(pick => pick.Prize == prize) == 3;
                        won = third && tiers.Count == 0 ? configuration.BonusFreeSpinsPrizes[(int)prize - 1] : null;
                        jackpot = third && tiers.Count > 0 ? tiers[(int)prize - 1] * state.LastBet : 0;
                        _balance += jackpot;
                    }
                    if (won != null)
                    {
                        state.FreeSpinsLeft += won[0];
                        state.FreeSpinsTotal += won[0];
                        state.FreeSpinsMultiplier = won[1];
                    }
                    var prizes = new JArray(configuration.BonusFreeSpinsPrizes.Select((p, i) => new JObject
                    {
                        ["id"] = i + 1, ["type"] = "BONUS_FREE_SPINS", ["freeSpinsNumber"] = p[0], ["freeSpinsMultiplier"] = p[1]
                    }));
                    answer = new JObject
                    {
                        ["userSelection"] = selection,
                        ["userChoices"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)),
                        ["icons"] = new JArray(state.BonusValues),
                        ["bonusFreeSpinsPrizeMessages"] = prizes,
                        // (182's game reads the table as bonusPrizeMessages, the items not picked yet as its picks left.)
                        ["bonusPrizeMessages"] = prizes,
                        ["bonusMaxLevel"] = state.BonusValues.Count - state.BonusPicksMade.Select(pick => pick.Choice).Distinct().Count(),
                        ["levelAmount"] = prize,
                        // (It pays no coins but a tier's jackpot: its amount that, or where the machine's game reads so (182's), the free spins won.)
                        ["amount"] = configuration.BonusFreeSpinsAmount ? won?[0] ?? 0 : jackpot,
                        ["totalWin"] = jackpot,
                        // (The tiers' jackpots: each its multiple of the line bet, with no fixed part.)
                        ["values"] = tiers.Count > 0 ? new JArray(tiers) : null,
                        ["bonusGamePrizes"] = tiers.Count > 0 ? new JArray(tiers.Select(_ => 0)) : null,
                        ["totalbet"] = state.LastBet,
                        ["bonusState"] = won != null || jackpot > 0 ? configuration.BonusFinishedState : configuration.BonusPlayingState,
                        ["additionalValues"] = tiers.Count > 0 ? RestoredPicks(state, action) : null
                    };
                    if (won != null || jackpot > 0)
                    {
                        state.BonusOpen = false;
                        state.BonusValues = null;
                    }
                }
                else if (state.BonusOpen && configuration.BonusWheels.Count > 0)
                {
                    // (Start or Play tells the wheels; a pick stops the pointers left on the wheel of its level (bonusLevel), those stopped on a
                    // jackpot going on to the next wheel, the game ending where none does or on the third wheel.)
                    var stops = action == "Start" || action == "Play" ? new List<int>() : Enumerable.Range(0, 3 - state.WheelPointersLost).Select(_ => 12 * state.WheelLevel + _random.Next(12)).ToList();
                    var won = stops.Sum(stop => configuration.BonusWheels[stop].Type == "WinCoins" ? (long)configuration.BonusWheels[stop].Value * state.LastBet : 0);
                    _balance += won;
                    state.WheelWin += won;
                    var goingOn = stops.Count(stop => configuration.BonusWheels[stop].Type == "Jackpot");
                    (state.WheelLevel, state.WheelPointersLost) = stops.Count == 0 ? (state.WheelLevel, state.WheelPointersLost) : (state.WheelLevel + 1, 3 - goingOn);
                    state.BonusOpen = stops.Count == 0 || goingOn > 0 && state.WheelLevel < 3;
                    answer = new JObject
                    {
                        ["WheelStates"] = new JArray(configuration.BonusWheels.Select(prize => new JObject { ["Type"] = prize.Type, ["Value"] = prize.Value })),
                        ["values"] = new JArray(stops), ["amount"] = state.WheelWin, ["totalWin"] = state.WheelWin, ["totalbet"] = state.LastBet, ["bonusLevel"] = state.WheelLevel,
                        ["bonusState"] = state.BonusOpen ? configuration.BonusPlayingState : configuration.BonusFinishedState
                    };
                    if (!state.BonusOpen)
                        (state.WheelLevel, state.WheelPointersLost, state.WheelWin) = (0, 0, 0);
                }
                else if (state.BonusOpen && configuration.BonusPickPrizes.Count > 0)
                {
                    // A pick of a prize table: each item holds one, drawn; a pick reveals its item's, the game ends once no pick is left.
                    if (state.BonusValues == null)
                    {
                        state.BonusValues = Enumerable.Range(0, configuration.BonusPrizes).Select(_ => (long)_random.Next(1, configuration.BonusPickPrizes.Count + 1)).ToList();
                        state.BonusPicksMade.Clear();
                        state.BonusPicksLeft = configuration.BonusPicks;
                        state.BonusAmount = 0;
                    }
                    var prize = 0;
                    if (action != "Start" && action != "Play")
                    {
                        selection = Math.Clamp(selection, 0, state.BonusValues.Count - 1);
                        prize = (int)state.BonusValues[selection];
                        state.BonusPicksMade.Add((selection, prize));
                        var (type, multiplier) = configuration.BonusPickPrizes[prize - 1];
                        var pick = type == "Points" || type == "JACKPOT";
                        var coins = pick ? 0 : (long)(multiplier * AverageBet(state));
                        state.BonusPicksLeft -= pick ? 0 : 1;
                        state.BonusAmount += coins;
                    }
                    var rest = Enumerable.Range(0, state.BonusValues.Count).Where(item => state.BonusPicksMade.All(made => made.Choice != item)).Select(item => state.BonusValues[item]).ToList();
                    var finished = state.BonusPicksLeft <= 0 || rest.Count == 0;
                    answer = new JObject
                    {
                        ["userSelection"] = selection,
                        ["winningSet"] = prize,
                        ["bonusPrizeMessages"] = new JArray(configuration.BonusPickPrizes.Select((p, i) => new JObject { ["id"] = i + 1, ["type"] = p.Type, ["multiplier"] = p.Multiplier })),
                        ["icons"] = new JArray(finished && configuration.BonusPickBoardRevealed ? rest : state.BonusPicksMade.Select(made => (long)made.Prize)),
                        ["values"] = finished ? new JArray(rest) : null,
                        ["bonusMaxLevel"] = state.BonusPicksLeft,
                        ["averageBet"] = AverageBet(state),
                        ["amount"] = state.BonusAmount,
                        ["totalWin"] = state.BonusAmount,
                        ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState,
                        // (Its restore tells the picks made before: their prizes and items.)
                        ["additionalValues"] = RestoredPicks(state, action)
                    };
                    if (finished)
                    {
                        // (Its win is paid as it ends: a start while it goes on tells the balance without it, as the game pays it whole.)
                        _balance += state.BonusAmount;
                        state.BonusOpen = false;
                        state.BonusValues = null;
                    }
                }
                else if (state.BonusOpen && state.BonusRoomRetelling && action != "Start" && action != "Play")
                {
                    // (9's restore asks for the room it opened in again, a pick of it: no pick, the room as it stands; none picked in it yet,
                    // no icons and the room's prizes as its values, as the room's pick told them and its rooms read a room started afresh.)
                    state.BonusRoomRetelling = false;
                    var made = state.BonusRoundPicks.Skip(1).ToList();
                    answer = new JObject
                    {
                        ["userSelection"] = selection, ["icons"] = made.Count == 0 ? null : new JArray(made.Select(pick => pick.Choice)),
                        ["values"] = made.Count == 0 ? new JArray(state.BonusValues) : new JArray(made.Select(pick => pick.Prize)),
                        ["additionalValues"] = new JObject { ["RESTORE_ICONS"] = new JArray(state.BonusValues) },
                        ["amount"] = state.BonusAmount, ["totalWin"] = state.BonusAmount, ["totalbet"] = state.LastBet, ["bonusState"] = configuration.BonusPlayingState
                    };
                }
                else if (state.BonusOpen)
                {
                    // (The scatters' pick that wins the bonus game: the draw it makes tells the picked one's prize as it, paying nothing.)
                    var pickBonus = false;
                    if (state.BonusValues == null)
                    {
                        // The bonus's prizes are drawn when it is first asked for, one per item to pick.
                        // (A pick among the scatters holds one for each of them.)
                        var scatters = configuration.ScatterPicks ? state.LastLines.Where(line => (bool?)line["scatter"] == true).Sum(line => line["icons"].Count()) : 0;
                        state.BonusValues = BonusPrizes(configuration, state, Math.Max(Math.Max(configuration.BonusPrizes, configuration.BonusPicks), scatters));
                        state.BonusPicksLeft = configuration.BonusPicks;
                        // (A game of rooms, where it is not the pick among the scatters: its first prizes are the rooms' picks, one a room.)
                        state.BonusRooms = configuration.BonusRoomPicks > 0 && (scatters == 0 || state.BonusGameWon);
                        if (state.BonusRooms)
                        {
                            state.BonusValues = Enumerable.Range(0, configuration.BonusPrizes).Select(_ => (long)(configuration.BonusRoomPicksExact ? configuration.BonusRoomPicks : _random.Next(1, configuration.BonusRoomPicks + 1))).ToList();
                        }

                        state.BonusAmount = 0;
                        state.BonusPicksMade.Clear();
                        state.RoomPicks = null;
                        state.BonusSecondValues = configuration.BonusKeyPick > 0 ? BonusPrizes(configuration, state, configuration.BonusSecondRoundPrizes) : null;
                        state.BonusSecondRound = false;
                        state.BonusJackpot = 0;
                        state.BonusRoundPicks.Clear();
                        pickBonus = configuration.ScatterPickBonus && scatters > 0;
                        state.BonusKinds = state.BonusValues.Select(_ => configuration.BonusItemKinds.Count > 0 ? configuration.BonusItemKinds[_random.Next(configuration.BonusItemKinds.Count)] : 0).ToList();
                    }

                    var bonusGameWon = false;
                    var bonusLost = false;
                    var failed = false;
                    long levelAmount = 0;
                    List<long> rooms = null, dice = null;
                    // Start (or Play, a restore) tells the bonus as it stands; a selection picks.
                    if (action != "Start" && action != "Play")
                    {
                        var choice = selection;
                        if (configuration.BonusDrawnFrom > 0)
                        {
                            selection = _random.Next(Math.Min(configuration.BonusDrawnFrom, state.BonusValues.Count));
                        }

                        // (A mini game of re-spins, or of free spins to choose, pays no coins: its prize is the re-spins, or the chosen free spins.)
                        levelAmount = configuration.ScatterReSpins > 0 || configuration.ScatterChoices.Count > 0 ? 0 : state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)];
                        if (configuration.ScatterPaysAll)
                        {
                            levelAmount = state.BonusValues.Sum();
                        }
                        if (state.BonusRooms)
                        {
                            // The room picked pays nothing: its picks follow (their prizes coins), then one more ends the game.
                            state.BonusRooms = false;
                            rooms = state.RoomPicks = state.BonusValues;
                            state.BonusPicksLeft = (int)levelAmount + (configuration.BonusRoomEndsOnItsPicks ? 1 : 2);
                            state.BonusValues = BonusPrizes(configuration, state, configuration.BonusRoomDice > 0 ? 5 * configuration.BonusRoomDice + 1 : configuration.BonusPrizes);
                            levelAmount = 0;
                        }
                        else if (configuration.BonusRoomDice > 0 && selection < 0)
                        {
                            // (No item picked, the room's button: its dice thrown pay the room's prize at their faces' sum, less one a die.)
                            dice = Enumerable.Range(0, configuration.BonusRoomDice).Select(_ => (long)_random.Next(1, 7)).ToList();
                            levelAmount = state.BonusValues[(int)dice.Sum() - dice.Count];
                        }
                        else if (configuration.BonusMatchThree)
                        {
                            // (Three of a kind: every pick the first prize.)
                            levelAmount = state.BonusValues[0];
                        }
                        if (pickBonus)
                        {
                            state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)] = levelAmount = -1;
                        }

                        bonusGameWon = levelAmount == -1;
                        // (The second round's pick pays from its own prizes; the key's pick wins nothing and opens it.)
                        var secondRound = state.BonusSecondRound;
                        if (secondRound)
                        {
                            // (Where the machine's second round's pick wins its jackpot, the picked item holds the jackpot's prize.)
                            if (configuration.BonusSecondRoundJackpot > 0)
                            {
                                state.BonusJackpot = configuration.BonusSecondRoundJackpot;
                                state.BonusSecondValues[Math.Clamp(selection, 0, state.BonusSecondValues.Count - 1)] = state.BonusJackpot * TotalBet(state);
                            }
                            levelAmount = state.BonusSecondValues[Math.Clamp(selection, 0, state.BonusSecondValues.Count - 1)];
                        }
                        else if (configuration.BonusKeyPick > 0 && configuration.BonusKeyPick == configuration.BonusPicks - state.BonusPicksLeft + 1)
                        {
                            state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)] = levelAmount = 0;
                        }
                        else if (configuration.BonusFailPicks.Contains(state.BonusPicksMade.Count + 1))
                        {
                            (levelAmount, failed) = (0, true);
                        }
                        else if (configuration.BonusLastItemPick == state.BonusPicksMade.Count + 1)
                        {
                            levelAmount = state.BonusValues[^1];
                        }
                        state.BonusSecondRound = !secondRound && configuration.BonusKeyPick > 0 && levelAmount == 0;
                        // (An item of extra picks, BonusExtraPickItems, pays nothing and gives them back, told as its negative count.)
                        var extraPicks = levelAmount < -1 ? -levelAmount : 0;
                        levelAmount = Math.Max(0, levelAmount);
                        if (configuration.WheelJackpot > 0)
                        {
                            levelAmount = (long)(configuration.ProgressiveMultipliers.GetValueOrDefault(configuration.WheelJackpot) * TotalBet(state)) + BarSteps(configuration, state) * state.LastBet;
                            state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)] = -levelAmount;
                        }
                        // (A game lost on its last pick: it wins nothing, and the prizes won before are taken back.)
                        bonusLost = configuration.BonusLost && state.BonusPicksLeft == 1 && !secondRound;
                        if (bonusLost)
                        {
                            levelAmount = 0;
                            _balance -= state.BonusAmount;
                        }
                        if (configuration.ScatterChoices.Count > 0)
                        {
                            var chosen = configuration.ScatterChoices[Math.Clamp(choice, 0, configuration.ScatterChoices.Count - 1)];
                            state.ScatterChoice = choice;
                            state.FreeSpinsLeft += chosen[0];
                            state.FreeSpinsTotal += chosen[0];
                            state.FreeSpinsMultiplier = chosen[1];
                        }

                        // (107's buns: the prize times the buns picked so far.)
                        var won = configuration.BonusMultiplyingKind < 0 ? levelAmount : levelAmount * state.BonusPicksMade.Append((choice, Math.Clamp(selection, 0, state.BonusValues.Count - 1)))
                            .Count(pick => state.BonusKinds[pick.Item2] == configuration.BonusMultiplyingKind);
                        state.BonusAmount += won;
                        // (58's levels and 9's rooms are paid as the game ends: a start while it goes on tells the balance without them, as the game pays its win whole.)
                        _balance += configuration.BonusLevelsRestored || configuration.BonusRoomRetold ? 0 : won;
                        state.BonusPicksLeft -= secondRound ? 0 : 1 - (int)extraPicks;
                        state.BonusPicksMade.Add((choice, Math.Clamp(selection, 0, state.BonusValues.Count - 1)));
                        state.BonusRoundPicks.Add((choice, levelAmount, secondRound));
                        levelAmount -= extraPicks;
                    }

                    var values = rooms ?? state.BonusValues;
                    var finished = (state.BonusPicksLeft <= 0 || configuration.BonusFailItems > 0 && action != "Start" && action != "Play" && levelAmount == 0 && rooms == null) && !state.BonusSecondRound;
                    answer = new JObject
                    {
                        ["userSelection"] = selection,
                        ["userChoices"] = configuration.BonusPrizeTable ? new JArray(state.BonusPicksMade.Select(pick => pick.Choice)) : new JArray(selection),
                        ["values"] = !configuration.BonusRoomPrizesOnItsPick ? new JArray(state.BonusSecondValues ?? values) : state.BonusRooms ? null : new JArray(state.BonusValues),
                        ["possibleWins"] = new JArray(values),
                        // The prizes as the game's choices (a wheel's sectors), each its multiple of the line bet (its coins where the wheel
                        // wins a jackpot), and the one picked.
                        // (Where the game gives re-spins, each choice reveals its count: the chosen one the scatter's spin told.)
                        ["scatterInfos"] = new JArray(values.Select((v, i) => new JObject { ["Id"] = i, ["ProgressiveMultiplier"] = configuration.WheelJackpot > 0 ? v : v / Math.Max(1, state.LastBet),
                            ["ReSpinCount"] = configuration.ScatterReSpins > 0 ? (i == Math.Clamp(selection, 0, values.Count - 1) ? configuration.ScatterReSpins : 1 + i % 5) : 0,
                            // (Where it is a choice of free spins, each choice's.)
                            ["FreeSpinCount"] = i < configuration.ScatterChoices.Count ? configuration.ScatterChoices[i][0] : 0 })),
                        ["choose"] = Math.Clamp(selection, 0, values.Count - 1),
                        ["progressivePrize"] = levelAmount,
                        ["jackpotWon"] = configuration.WheelJackpot > 0 && action != "Start" && action != "Play",
                        ["icons"] = configuration.BonusPrizeTable ? new JArray(state.BonusPicksMade.Select(pick => pick.Prize)) : new JArray(dice ?? values),
                        // (The prize table: each prize's id, its index, coins; each pick's coins.)
                        ["bonusPrizeMessages"] = configuration.BonusPrizeTable ? new JArray(values.Select((v, i) => new JObject { ["id"] = i, ["type"] = configuration.BonusPrizeType })) : null,
                        ["bonusGamePrizes"] = configuration.BonusPrizeTable ? new JArray(state.BonusPicksMade.Select(pick => values[pick.Prize])) : null,
                        ["zIcons"] = configuration.BonusRevealedAtEnd && !finished || configuration.BonusZIconsUntold ? null : new JArray(values.Select((v, i) => new JObject { ["position"] = i, ["value"] = v })),
                        ["fatures"] = new JArray(configuration.ScatterChoices.Select(c => new JObject { ["freeSpins"] = c[0], ["freeSpinsMultiplier"] = c[1] })),
                        ["amount"] = configuration.BonusAmountPerPick ? levelAmount : state.BonusAmount,
                        // (Or the pick's prize by its id in the table, its item's: 214's picks read it so.)
                        ["levelAmount"] = configuration.BonusPrizeIdTold && action != "Start" && action != "Play" ? Math.Clamp(selection, 0, values.Count - 1) : levelAmount,
                        ["totalWin"] = bonusLost ? 0 : state.BonusAmount,
                        ["totalbet"] = state.LastBet,
                        ["bonusMaxLevel"] = configuration.BonusPicks,
                        ["jackpot"] = state.BonusJackpot,
                        ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState
                    };
                    // (Three of a kind, 9's rabbits and 14's panthers: a pick's icons the places picked so far, the one that ends it every place's prize
                    // (BonusEndIcons places), the picked ones the first prize, the others the other prizes in turn, three each.)
                    if (configuration.BonusMatchThree && action != "Start" && action != "Play" && rooms == null)
                    {
                        var picked = state.BonusPicksMade.Skip(state.RoomPicks != null ? 1 : 0).Select(pick => pick.Choice).ToList();
                        var others = Enumerable.Range(0, configuration.BonusEndIcons).Where(place => !picked.Contains(place)).ToList();
                        answer["icons"] = !finished ? new JArray(picked) : new JArray(Enumerable.Range(0, configuration.BonusEndIcons)
                            .Select(place => picked.Contains(place) ? values[0] : values[1 + others.IndexOf(place) / 3 % (values.Count - 1)]));
                    }
                    // (The answer that ends it tells that many icons, each place's prize in turn: 9's swords read all 18 as their end.)
                    if (configuration.BonusEndIcons > 0 && finished && !configuration.BonusMatchThree)
                        answer["icons"] = new JArray(Enumerable.Range(0, configuration.BonusEndIcons).Select(place => values[place % values.Count]));
                    if (configuration.BonusPickValueTold && action != "Start" && action != "Play" && rooms == null)
                        answer["values"] = new JArray(levelAmount);
                    // (Or the picks made as the choices, none on a new game's start, 14's fences' rounds played.)
                    if (configuration.BonusChoicesMade)
                        answer["userChoices"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice));
                    // (Or a pick that wins one division of 14's meter, one that wins nothing none.)
                    if (configuration.BonusPickDivisions && action != "Start" && action != "Play" && rooms == null)
                        answer["values"] = new JArray(levelAmount > 0 ? 1 : 0);
                    // (A fail, BonusFailPicks: its item told as 0 among the prizes.)
                    foreach (var told in new[] { answer["values"], answer["icons"] }.OfType<JArray>().Where(told => failed && told.Count == values.Count && selection >= 0 && selection < told.Count))
                        told[selection] = 0;
                    if (configuration.BonusCoinTable)
                    {
                        // (An item of extra picks, BonusExtraPickItems, their count: 200's PicksRef.)
                        answer["bonusPrizeMessages"] = new JArray(values.Select((v, i) => v < -1 ? new JObject { ["id"] = i, ["type"] = "PicksRef", ["PicksNumber"] = -v }
                            : i == 0 && configuration.BonusCoinTableJackpot > 0 ? new JObject { ["id"] = i, ["type"] = "JackpotRef", ["Multiplier"] = configuration.BonusCoinTableJackpot }
                            : new JObject { ["id"] = i, ["type"] = "CoinRef", ["CoinsPrize"] = v / Math.Max(1, TotalBet(state)) }));
                        answer["winningSet"] = Math.Clamp(selection, 0, values.Count - 1);
                        answer["icons"] = new JArray(Enumerable.Range(0, values.Count).Where(i => state.BonusPicksMade.All(pick => pick.Prize != i)));
                    }

                    if (configuration.BonusItemKinds.Count > 0)
                    {
                        answer["additionalIcons"] = new JArray(state.BonusPicksMade.Select(pick => state.BonusKinds[pick.Prize]));
                        foreach (var icon in answer["zIcons"]?.OfType<JObject>() ?? [])
                            icon["type"] = state.BonusKinds[(int)icon["position"]];
                        if (configuration.BonusMultiplyingKind >= 0)
                            answer["multiplayer"] = state.BonusPicksMade.Count(pick => state.BonusKinds[pick.Prize] == configuration.BonusMultiplyingKind);
                    }

                    if (configuration.BonusKindsTold && action != "Start" && action != "Play")
                    {
                        if (finished)
                            answer["values"] = new JArray(state.BonusKinds);
                        else
                            ((JArray)answer["zIcons"]).Add(new JObject { ["position"] = selection, ["value"] = state.BonusKinds[Math.Clamp(selection, 0, state.BonusKinds.Count - 1)] });
                    }

                    if (action == "Play" && configuration.BonusPicksInTurn)
                    {
                        // A restore of a game that replays its picks in turn tells them: their items and prizes (105's as userChoices and icons;
                        // where the game opened in a room, 91's, as icons and values, its room's pick apart: NUMBER_OF_ROOM its item, FAILS the rooms' picks).
                        var made = state.BonusPicksMade.Skip(state.RoomPicks != null ? 1 : 0).ToList();
                        answer["userChoices"] = new JArray(made.Select(pick => pick.Choice));
                        answer["icons"] = new JArray(made.Select(pick => state.BonusValues[pick.Prize]));
                        if (state.RoomPicks != null)
                        {
                            answer["icons"] = new JArray(made.Select(pick => pick.Choice));
                            answer["values"] = new JArray(made.Select(pick => state.BonusValues[pick.Prize]));
                            answer["additionalValues"] = new JObject { ["NUMBER_OF_ROOM"] = state.BonusPicksMade[0].Choice, ["FAILS"] = new JArray(state.RoomPicks) };
                        }
                    }

                    if (action == "Play" && configuration.BonusLevelsRestored)
                    {
                        answer["icons"] = new JArray(state.BonusRoundPicks.Select(pick => pick.Prize));
                        answer["savedDataByLevels"] = new JArray(state.BonusRoundPicks.Select(_ => new JArray(state.BonusValues)));
                        answer["userChoices"] = new JArray(state.BonusRoundPicks.Select(pick => pick.Choice));
                    }

                    // (None made: none told, as 23's start reads a new game, its intro shown; a lobby of rooms tells its rooms' picks, as 45's start reads them.)
                    if (configuration.BonusPicksRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count == 0 && !state.BonusRooms)
                        answer["icons"] = null;
                    else if (configuration.BonusPicksRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        answer["icons"] = new JArray(state.BonusPicksMade.Select(pick => pick.Prize));
                        answer["values"] = new JArray(state.BonusRoundPicks.Select(pick => pick.Prize));
                        // (Where each pick tells its own prize, 30's, the prizes and the game restored as its restore reads them.)
                        if (configuration.BonusAmountPerPick)
                            answer["additionalValues"] = new JObject { ["RESTORE_ICONS"] = new JArray(state.BonusValues), ["IS_BONUS_GAME_RESTORED"] = true };
                        // (Where it opened in a room: the room picked as its selection, USER_CHOISE_IN_NEW_LEWEL and NUMBER_OF_ROOM, the rooms' picks as
                        // RESTORE_ICONS and FAILS, and as its icons until the room's first pick, then those picks' items; their prizes as values and
                        // additionalIcons, their count as bonusRound: 56's and 45's restores; the game restored, as the older smart games' base reads it: 34's.)
                        if (state.RoomPicks != null)
                        {
                            var made = state.BonusRoundPicks.Skip(1).ToList();
                            answer["userSelection"] = state.BonusPicksMade[0].Choice;
                            answer["bonusRound"] = made.Count;
                            answer["icons"] = made.Count == 0 ? new JArray(state.RoomPicks) : new JArray(made.Select(pick => pick.Choice));
                            answer["values"] = answer["additionalIcons"] = new JArray(made.Select(pick => pick.Prize));
                            // (None made in the room: no picks' prizes, as 34's restore reads its room alone.)
                            if (made.Count == 0)
                                answer["additionalIcons"] = null;
                            answer["additionalValues"] = new JObject
                            {
                                ["USER_CHOISE_IN_NEW_LEWEL"] = state.BonusPicksMade[0].Choice, ["RESTORE_ICONS"] = new JArray(state.RoomPicks),
                                ["NUMBER_OF_ROOM"] = state.BonusPicksMade[0].Choice, ["FAILS"] = new JArray(state.RoomPicks), ["IS_BONUS_GAME_RESTORED"] = true,
                                ["MULTIPLIERS"] = new JArray(state.RoomPicks)
                            };
                            state.BonusRoomRetelling = configuration.BonusRoomRetold;
                        }
                    }

                    if (configuration.BonusLastPickRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        var last = state.BonusPicksMade[^1];
                        (answer["bonusLevel"], answer["userSelection"], answer["levelAmount"]) = (state.BonusPicksMade.Count, last.Choice, state.BonusValues[last.Prize]);
                    }

                    if (configuration.BonusRoundRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        (answer["bonusLevel"], answer["icons"], answer["values"]) = (state.BonusPicksMade.Count, null, new JArray(state.BonusPicksMade[^1].Choice));
                        answer["additionalValues"] = new JObject { ["RESTORE_ICONS"] = new JArray(state.BonusValues), ["RESTORE_KEYPOSITION"] = 0 };
                    }

                    if (configuration.BonusStepsRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        (answer["icons"], answer["values"]) = (new JArray(state.BonusPicksMade.Select(pick => pick.Choice)), new JArray(state.BonusValues));
                        answer["additionalIcons"] = new JArray(state.BonusRoundPicks.Select(pick => pick.Prize));
                    }

                    if (configuration.BonusRowsRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        // (28's tower: each row climbed its cells, each row's picks, one a row here, and the game restored)
                        answer["additionalValues"] = new JObject { ["KEYPOSITION"] = new JArray(state.BonusPicksMade.Select(_ => new JArray(state.BonusValues))),
                            ["RESTORE_ICONS"] = new JArray(state.BonusPicksMade.Select(pick => new JArray(pick.Choice))), ["IS_BONUS_GAME_RESTORED"] = true };
                    }

                    if (configuration.BonusJewelsRestored && (action == "Start" || action == "Play") && state.BonusPicksMade.Count > 0)
                    {
                        // (33's jewels: its hero its first pick's item, each level after it its prizes and its pick, and the game restored)
                        var levels = state.BonusPicksMade.Skip(1).ToList();
                        answer["additionalValues"] = new JObject { ["ITEM_COLOR"] = state.BonusPicksMade[0].Choice, ["RESTORE_ICONS"] = new JArray(levels.Select(_ => new JArray(state.BonusValues))),
                            ["RESTORE_CHOISES"] = new JArray(levels.Select(pick => new JArray(pick.Choice))), ["IS_BONUS_GAME_RESTORED"] = true };
                    }

                    if (configuration.BonusBurgerRestored && action == "Play" && state.BonusPicksMade.Count > 0)
                    {
                        // (107's burger: its picks' prizes, items and kinds in turn, a bacon pick's slices, and the win so far)
                        answer["additionalValues"] = new JObject { ["RESTORE_ICONS"] = new JArray(state.BonusPicksMade.Select(pick => state.BonusValues[pick.Prize])),
                            ["USER_CHOISE_IN_NEW_LEWEL"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)),
                            ["PRIZE_TYPES"] = new JArray(state.BonusPicksMade.Select(pick => state.BonusKinds[pick.Prize])), ["KEYS_COUNTER"] = 1 };
                        answer["bonusWinSum"] = state.BonusAmount;
                    }

                    if (action == "Play" && configuration.BonusKeyPick > 0)
                    {
                        // A restore of a game with a key's second round (25's) tells the picks made before: the first round's prizes and
                        // places in turn, the second round's, and whether the last key's round is played.
                        var first = state.BonusRoundPicks.Where(pick => !pick.Second).ToList();
                        var second = state.BonusRoundPicks.Where(pick => pick.Second).ToList();
                        answer["additionalValues"] = new JObject
                        {
                            ["RESTORE_ICONS"] = new JArray(first.Select(pick => pick.Prize)), ["RESTORE_CHOISES"] = new JArray(first.Select(pick => pick.Choice)),
                            ["BONUS_ROUND"] = new JArray(second.Select(pick => pick.Prize)), ["ADDITIONAL_ITEMS"] = new JArray(second.Select(pick => pick.Choice)),
                            ["USER_CHOISE_IN_NEW_LEWEL"] = !state.BonusSecondRound
                        };
                    }

                    if (configuration.BonusFuelShip > 0 && action != "Start" && action != "Play" && state.BonusPicksMade.Count == 1)
                    {
                        var hit = Enumerable.Range(1, configuration.BonusFuelShip).Select(place => (selection + place) % state.BonusValues.Count).ToList();
                        state.BonusAmount += hit.Sum(place => state.BonusValues[place]);
                        _balance += hit.Sum(place => state.BonusValues[place]);
                        answer["zIcons"] = new JArray(hit.Select(place => new JObject { ["position"] = place, ["value"] = state.BonusValues[place] }));
                        (answer["amount"], answer["totalWin"]) = (state.BonusAmount, state.BonusAmount);
                    }

                    if (finished)
                    {
                        _balance += configuration.BonusLevelsRestored || configuration.BonusRoomRetold ? state.BonusAmount : 0;
                        // (A bonus game won stays open for its mini game.)
                        state.BonusOpen = state.BonusGameWon = bonusGameWon;
                        state.BonusValues = null;
                        // A progressive's game played to its end: the start's last spin names it no more.
                        if (state.ProgressiveOpen)
                        {
                            state.ProgressiveOpen = false;
                            state.LastSpin["scatter"] = false;
                            state.LastSpin["minigameId"] = 0;
                        }

                        // A dance board's bonus played to its end: its board names the feature no more.
                        if (configuration.DanceBoard.Count > 0)
                        {
                            state.LastSpin["features"] = Features(configuration, state);
                        }
                    }
                }
            }

            await WriteJson(context.Response, answer ?? new JObject { ["error"] = "no bonus to play" }, answer == null ? 400 : 200);
        }

        /// <summary>A restore's (Play) picks made before: their prizes (RESTORE_ICONS) and items (USER_CHOISE_IN_NEW_LEWEL; 92's RESTORE_CHOISES), in turn.</summary>
        private static JObject RestoredPicks(MachineState state, string action) => action != "Play" ? null : new JObject
        {
            ["RESTORE_ICONS"] = new JArray(state.BonusPicksMade.Select(pick => pick.Prize)), ["USER_CHOISE_IN_NEW_LEWEL"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)),
            ["RESTORE_CHOISES"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice))
        };

        /// <summary>A spin of the jackpot wheels' bonus (MachineConfiguration.JackpotWheel); Start (or Play) tells it as it stands.</summary>
        private JObject JackpotWheels(MachineConfiguration configuration, MachineState state, string action)
        {
            if (state.BonusValues == null)
            {
                state.BonusValues = new List<long>();
                state.BonusPicksLeft = configuration.BonusPicks;
                state.BonusAmount = 0;
                state.WheelChoices.Clear();
                state.WheelRound = 1;
            }

            var (sector, won, prize) = (0, 0, 0L);
            long Jackpot(int id) => (long)(configuration.ProgressiveMultipliers.GetValueOrDefault(id) * TotalBet(state));
            var spun = action != "Start" && action != "Play";
            var first = spun && state.WheelRound == 1;
            if (first)
            {
                sector = _random.Next(configuration.JackpotWheel.Count);
                won = configuration.JackpotWheel[sector];
                state.WheelChoices.Add(won);
                state.BonusPicksLeft--;
                prize = won > 0 ? Jackpot(won) : 0;
                state.WheelRound = won < 0 ? 2 : 1;
            }
            else if (spun)
            {
                sector = _random.Next(configuration.JackpotWheelMultipliers.Count);
                won = configuration.JackpotWheelMultipliers[sector];
                prize = won * Jackpot(-state.WheelChoices.Last());
                state.WheelRound = 1;
            }

            state.BonusAmount += prize;
            _balance += prize;
            var freeSpins = first && won == 0;
            var finished = spun && state.WheelRound == 1 && (freeSpins || state.BonusPicksLeft <= 0);
            if (freeSpins)
            {
                state.FreeSpinsLeft += configuration.FreeSpinsWon;
                state.FreeSpinsTotal = state.FreeSpinsLeft;
                state.LastSpin["freeSpins"] = state.FreeSpinsLeft;
                state.LastSpin["totalFreeSpins"] = state.FreeSpinsTotal;
            }
            if (finished)
            {
                // (The game's state, which 162 asks as it ends, tells its last spin's bonus played: no more a bonus.)
                state.BonusOpen = false;
                state.BonusValues = null;
                state.LastSpin["bonus"] = false;
            }

            return new JObject
            {
                ["userSelection"] = sector, ["bonusRound"] = state.WheelRound, ["winningSet"] = won, ["userChoices"] = new JArray(state.WheelChoices),
                ["levelAmount"] = prize, ["amount"] = state.BonusAmount, ["totalWin"] = state.BonusAmount, ["totalbet"] = state.LastBet,
                ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState
            };
        }

        /// <summary>A spin of the prize wheels' bonus (MachineConfiguration.PrizeWheel); Start (or Play) tells it as it stands.</summary>
        private JObject PrizeWheels(MachineConfiguration configuration, MachineState state, string action)
        {
            if (state.BonusValues == null)
            {
                state.BonusValues = BonusPrizes(configuration, state, 1);
                state.WheelRound = 1;
                state.BonusPicksMade.Clear();
            }

            var spun = action != "Start" && action != "Play";
            var level = state.WheelRound;
            var wheel = level == 1 ? configuration.PrizeWheel : configuration.PrizeWheelJackpots;
            var sector = spun ? _random.Next(wheel.Count) : 0;
            var won = spun ? wheel[sector] : 0;
            if (spun && level == 1)
                state.BonusPicksMade.Add((sector, won));
            var reels = state.BonusValues[0];
            var total = level == 2 ? reels + (long)(configuration.ProgressiveMultipliers.GetValueOrDefault(won) * TotalBet(state)) : won > 0 ? won * reels : reels;
            var finished = spun && (level == 2 || won != 0);
            state.WheelRound = spun && !finished ? 2 : level;
            if (spun && level == 1 && won < 0)
            {
                state.FreeSpinsLeft -= won;
                state.FreeSpinsTotal = state.FreeSpinsLeft;
                state.LastSpin["freeSpins"] = state.FreeSpinsLeft;
                state.LastSpin["totalFreeSpins"] = state.FreeSpinsTotal;
            }
            if (finished)
            {
                _balance += total;
                state.BonusOpen = false;
                state.BonusValues = null;
                state.LastSpin["bonus"] = false;
            }

            return new JObject
            {
                ["bonusLevel"] = level, ["userSelection"] = sector, ["levelAmount"] = won, ["icons"] = new JArray(configuration.PrizeWheel.Concat(configuration.PrizeWheelJackpots)),
                ["bonusGamePrizes"] = new JArray(reels), ["amount"] = total, ["totalWin"] = total, ["totalbet"] = state.LastBet,
                ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState,
                // (Its restore tells the first wheel's sector, once it turned.)
                ["additionalValues"] = RestoredPicks(state, action)
            };
        }

        /// <summary>A pick of the ladder's bonus (MachineConfiguration.Ladder); Start (or Play) tells it as it stands.</summary>
        private JObject Ladder(MachineConfiguration configuration, MachineState state, string action, int selection)
        {
            if (state.BonusValues == null)
            {
                state.BonusValues = configuration.Ladder.Select(rung => (long)rung).ToList();
                state.LadderRung = 0;
            }

            int Move() => configuration.LadderMoves[_random.Next(configuration.LadderMoves.Count)];
            var picked = action != "Start" && action != "Play";
            var move = picked ? Move() : 0;
            var climbed = Math.Min(Math.Abs(move), state.BonusValues.Count - 1 - state.LadderRung);
            state.LadderRung += climbed;
            var finished = picked && (move <= 0 || state.LadderRung == state.BonusValues.Count - 1);
            var win = finished ? state.BonusValues[state.LadderRung] * state.LastBet : 0;
            var answer = new JObject
            {
                ["userSelection"] = selection, ["levelAmount"] = picked ? Math.Sign(move) * climbed : 0, ["values"] = new JArray(Move()), ["bonusLevel"] = state.LadderRung,
                ["icons"] = new JArray(state.BonusValues), ["amount"] = win, ["totalWin"] = win, ["totalbet"] = state.LastBet,
                ["bonusState"] = finished ? configuration.BonusFinishedState : configuration.BonusPlayingState
            };
            if (finished)
            {
                _balance += win;
                state.BonusOpen = false;
                state.BonusValues = null;
            }
            return answer;
        }

        /// <summary>A pick of the suspects' bonus (MachineConfiguration.SuspectsPicks); Start (or Play) tells it as it stands.</summary>
        private JObject Suspects(MachineConfiguration configuration, MachineState state, string action, int selection)
        {
            if (state.BonusValues == null)
            {
                state.BonusValues = BonusPrizes(configuration, state, configuration.BonusPrizes);
                state.BonusPicksMade.Clear();
                state.BonusPicksLeft = configuration.SuspectsPicks;
                state.BonusAmount = 0;
            }

            var picked = action != "Start" && action != "Play";
            var suspects = picked && state.BonusPicksLeft == 0;
            long levelAmount = 0, multiplier = 1;
            List<long> values = state.BonusValues;
            if (suspects)
            {
                var guilty = _random.Next(5);
                multiplier = selection == guilty ? configuration.SuspectsMultiplier : 1;
                values = Enumerable.Range(0, 5).Select(suspect => suspect == guilty ? (long)configuration.SuspectsMultiplier : 1).ToList();
            }
            else if (picked)
            {
                levelAmount = state.BonusValues[Math.Clamp(selection, 0, state.BonusValues.Count - 1)];
                state.BonusPicksMade.Add((selection, selection));
                // (A tile of nothing, BonusFailItems, is a diamond: three picks more, as 53 reads it.)
                state.BonusPicksLeft += levelAmount == 0 ? 2 : -1;
                state.BonusAmount += levelAmount;
                _balance += configuration.BonusLevelsRestored ? 0 : levelAmount;
            }

            var answer = new JObject
            {
                ["userSelection"] = selection, ["levelAmount"] = levelAmount, ["amount"] = state.BonusAmount, ["failsCount"] = state.BonusPicksLeft,
                ["values"] = new JArray(values), ["icons"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)), ["multiplayer"] = multiplier,
                ["totalWin"] = state.BonusAmount * multiplier, ["totalbet"] = state.LastBet,
                ["bonusState"] = suspects ? "ExtraPicked" : configuration.BonusPlayingState,
                // (Its restore: the tiles picked and their prizes, in turn.)
                ["additionalValues"] = action != "Play" ? null : new JObject
                {
                    ["RESTORE_ICONS"] = new JArray(state.BonusPicksMade.Select(pick => pick.Choice)),
                    ["RESTORE_CHOISES"] = new JArray(state.BonusPicksMade.Select(pick => state.BonusValues[pick.Choice]))
                }
            };
            if (suspects)
            {
                _balance += state.BonusAmount * (multiplier - (configuration.BonusLevelsRestored ? 0 : 1));
                state.BonusOpen = false;
                state.BonusValues = null;
            }
            return answer;
        }

        /// <summary>A pick of the stones' bonus (MachineConfiguration.Stones); Start (or Play) tells it as it stands.</summary>
        private JObject Stones(MachineConfiguration configuration, MachineState state, string action, int selection)
        {
            if (state.BonusValues == null)
            {
                state.BonusValues = configuration.Stones.Select(stone => (long)stone).ToList();
                state.LadderRung = 0;
                state.StoneLevels.Clear();
            }

            var picked = action != "Start" && action != "Play";
            var values = Enumerable.Range(0, configuration.BonusPrizes).Select(_ => configuration.StoneMoves[_random.Next(configuration.StoneMoves.Count)]).ToList();
            var last = state.LadderRung > state.BonusValues.Count;
            var move = picked ? values[Math.Clamp(selection, 0, values.Count - 1)] : 0;
            state.LadderRung += last ? 0 : move;
            var stone = Math.Min(state.LadderRung, state.BonusValues.Count) - 1;
            var prize = stone < 0 ? 0 : state.BonusValues[stone] * (last ? move : 1);
            var finished = picked && (last || move == 0);
            var answer = new JObject
            {
                ["userSelection"] = selection, ["values"] = new JArray(picked ? values : state.BonusValues.Select(value => value * configuration.StonesMultiplier)),
                ["multiplayer"] = configuration.StonesMultiplier, ["winningSet"] = 1, ["amount"] = prize * configuration.StonesMultiplier,
                ["totalWin"] = finished ? prize * state.LastBet : 0, ["totalbet"] = state.LastBet,
                ["bonusState"] = !finished ? configuration.BonusPlayingState : last ? configuration.BonusFinishedState : "Lose"
            };
            if (picked)
                state.StoneLevels.Add((selection, values));
            if (action == "Play")
            {
                // (Its restore: each pick's values and the pick, and the stone reached's prize.)
                answer["savedDataByLevels"] = new JArray(state.StoneLevels.Select(level => new JArray(level.Values)));
                answer["userChoices"] = new JArray(state.StoneLevels.Select(level => level.Choice));
                answer["bonusWinSum"] = (stone < 0 ? 0 : state.BonusValues[stone]) * configuration.StonesMultiplier;
            }
            if (finished)
            {
                _balance += prize * state.LastBet;
                state.BonusOpen = false;
                state.BonusValues = null;
            }
            return answer;
        }

        /// <summary>
        /// The win's kind by the names the client reads: none, a normal win, a big win from ten times the total bet,
        /// a mega win from twenty-five times.
        /// </summary>
        private static string WinType(long win, long totalBet)
        {
            return win <= 0 ? "NONE" : win >= 25 * totalBet ? "MEGA_WIN" : win >= 10 * totalBet ? "BIGWIN" : "NORMAL";
        }

        private JObject UserStatus() => new JObject { ["BalanceInCoins"] = _balance, ["Experience"] = _experience };

        private static JArray Features(MachineConfiguration configuration, MachineState state)
        {
            var features = new JArray(configuration.Features.Where(feature => configuration.DanceBoard.Count == 0 || feature.Key != "DANCE_BOARD").Select(feature =>
                new JObject { ["triggerType"] = feature.Key, ["values"] = JArray.FromObject(feature.Value) }));
            // The dance board as it stands: each chip's point and whether it may step.
            if (configuration.DanceBoard.Count > 0)
            {
                features.Add(new JObject { ["triggerType"] = "DANCE_BOARD", ["values"] = new JArray(new JObject
                {
                    ["BetId"] = state.LastBetId,
                    ["ChipDanceBoardGameMessages"] = new JArray(configuration.DanceBoardStepIcons.Select((icon, chip) => new JObject
                        { ["ChipId"] = chip, ["currentPosition"] = state.ChipPositions.GetValueOrDefault(chip), ["availableStep"] = state.ChipSteps.Contains(chip), ["Priority"] = chip })),
                    // (The feature its last throw started, while its re-spins or bonus go on.)
                    ["FeatureIdToStart"] = state.ReSpinsLeft > 0 || state.BonusOpen ? state.BoardFeature : -1,
                }) });
            }

            // The board game as it stands: its fields (the book's first page), its token's field and whether it may step.
            if (configuration.Board.Count > 0)
            {
                features.Add(new JObject { ["triggerType"] = "BOOK", ["values"] = new JArray(new JObject { ["pages"] = new JArray(new JObject
                {
                    ["boardGameMessage"] = new JArray(configuration.Board.Select((field, i) => new JObject { ["CardId"] = i + 1, ["PrizeType"] = field.Type, ["PrizeValue"] = field.Value }))
                }) }) });
                features.Add(new JObject { ["triggerType"] = "MONOPOLY", ["values"] = new JArray(new JObject { ["availableStep"] = state.BoardStep, ["currentPosition"] = state.BoardPosition + 1 }) });
            }

            // The board game's quests as they stand: each one's task, whether the last spin finished it, its prize and balance.
            if (configuration.QuestIcons.Count > 0)
            {
                features.Add(new JObject { ["triggerType"] = "QUEST_FEATURE", ["values"] = new JArray(Quests(configuration, state).Select((quest, id) => new JObject
                    { ["Id"] = id, ["TaskId"] = quest.Task, ["TaskFinished"] = quest.Finished, ["Prize"] = configuration.QuestPrize, ["Balance"] = quest.Balance, ["PrizePool"] = 0 })) });
            }

            // The wheel of prizes as it stands.
            if (configuration.WheelPrizes.Count > 0)
            {
                features.Add(new JObject { ["triggerType"] = "WHEEL", ["values"] = new JArray(Wheel(configuration, state).Select(prize => prize.DeepClone())) });
            }

            // A domino path as it stands (its dominoes since the bar last filled, the last spin's last) and its time left.
            if (configuration.Dominoes > 0)
            {
                var path = state.DominoPath.TakeLast(BarSteps(configuration, state)).ToList();
                features.Add(new JObject { ["triggerType"] = "DOMINO_FEATURE", ["values"] = new JArray(new JObject
                    { ["dominoPath"] = new JArray(path), ["generatedValues"] = new JArray(path.TakeLast(state.DominoesLaid)) }) });
                state.DominoesUntil ??= DateTime.UtcNow.AddHours(1);
                features.Add(new JObject { ["triggerType"] = "PROGRESS_FEATURE_TIMER", ["values"] = new JArray((int)(state.DominoesUntil.Value - DateTime.UtcNow).TotalSeconds) });
            }

            // A dance board's multiplier in play: the multipliers passed over, then the one won.
            if (state.WinMultiplier > 0)
            {
                features.Add(new JObject { ["triggerType"] = "WIN_MULTIPLIER", ["values"] = new JArray(configuration.DanceBoardWinMultipliers
                    .Where(multiplier => multiplier != state.WinMultiplier).Append(state.WinMultiplier)) });
            }

            // A dance board's re-spins of special icons in play: their prize tiers (the one reached won once they are over).
            if (state.SpecialCells != null)
            {
                features.Add(new JObject { ["triggerType"] = "SPECIAL_ICONS_WIN", ["values"] = new JArray(SpecialIconTiers(configuration, state, state.LastBet)
                    .Select(tier => new JObject { ["IconsCount"] = tier.Icons, ["WinAmount"] = tier.Prize, ["Won"] = tier.Won && state.ReSpinsLeft == 0 })) });
            }

            return features;
        }

        /// <summary>The machine's wheel of prizes, its six places drawn as it is first told.</summary>
        private static List<JObject> Wheel(MachineConfiguration configuration, MachineState state) =>
            state.Wheel ??= Enumerable.Range(0, 6).Select(_ => WheelPrize(configuration)).ToList();

        private static JObject WheelPrize(MachineConfiguration configuration)
        {
            var (type, value, mystery) = configuration.WheelPrizes[Random.Shared.Next(configuration.WheelPrizes.Count)];
            return new JObject { ["Type"] = type, ["Value"] = value, ["Won"] = false, ["Mystery"] = mystery };
        }

        /// <summary>
        /// The wheel after a spin: a paid one moves it on one place and wins the places of the reels that show its icon
        /// (their coins and jackpots paid, the total bet's multiples; their free spins, the count returned); a free one wins none.
        /// </summary>
        private int TurnWheel(MachineConfiguration configuration, MachineState state, List<List<int>> view, bool paid, long totalBet)
        {
            var wheel = Wheel(configuration, state);
            if (paid)
            {
                wheel.RemoveAt(0);
                wheel.Add(WheelPrize(configuration));
            }

            for (var place = 0; place < wheel.Count; place++)
            {
                var won = paid && place > 0 && place <= view.Count && view[place - 1].Contains(configuration.WheelIcon);
                wheel[place]["Won"] = won;
                _balance += won && (string)wheel[place]["Type"] != "FreeSpins" ? (long)((double)wheel[place]["Value"] * totalBet) : 0;
            }

            return wheel.Where(prize => (bool)prize["Won"] && (string)prize["Type"] == "FreeSpins").Sum(prize => (int)(double)prize["Value"]);
        }

        /// <summary>A board game's quests as they stand (each on its first task with nothing in its balance until a spin does one).</summary>
        private static List<(int Task, long Balance, bool Finished)> Quests(MachineConfiguration configuration, MachineState state) =>
            state.Quests ??= configuration.QuestIcons.Select(_ => (configuration.QuestTask, 0L, false)).ToList();

        /// <summary>Whether a view does a quest's task: its icon, or the wild, on a hotspot; every quest's icon on one reel.</summary>
        private static bool QuestDone(MachineConfiguration configuration, List<List<int>> view, int task, int quest) => task switch
        {
            1 => configuration.BoardDiceCells.Any(cell => view[cell.Reel][cell.Row] == configuration.QuestIcons[quest]),
            2 => configuration.BoardDiceCells.Any(cell => view[cell.Reel][cell.Row] == configuration.WildIcon),
            _ => view.Any(reel => configuration.QuestIcons.All(reel.Contains)),
        };

        /// <summary>The last spin's total bet: its line bet on each of its lines.</summary>
        private static long TotalBet(MachineState state) => state.LastBet * (int)state.LastSpin["linesCount"];

        /// <summary>A dance board's special icons' prize tiers: each its icons, its prize (that many line bets twice over) and
        /// whether it is the highest the special icons landed reach.</summary>
        private static IEnumerable<(int Icons, long Prize, bool Won)> SpecialIconTiers(MachineConfiguration configuration, MachineState state, long lineBet) =>
            configuration.SpecialIconTiers.Select(icons => (icons, 2L * icons * lineBet,
                icons == configuration.SpecialIconTiers.Where(tier => tier <= state.SpecialCells.Count).DefaultIfEmpty(-1).Max()));

        /// <summary>The room a bonus opens in: the server's draw of the machine's rooms (0 where it has none).</summary>
        /// <summary>A bonus's prizes, one per item to pick: coins, 1 to 10 times the bet.</summary>
        private List<long> BonusPrizes(MachineConfiguration configuration, MachineState state, int count)
        {
            // (Where the machine's prizes are each a different one, BonusPrizesDistinct, drawn from the ten.)
            var multiples = configuration.BonusPrizesDistinct ? Enumerable.Range(1, 10).OrderBy(_ => _random.Next()).ToList() : null;
            var prizes = Enumerable.Range(0, count).Select(i => (multiples?[i] ?? _random.Next(1, 11)) * Math.Max(1, configuration.BonusCoinTable ? TotalBet(state) : state.LastBet)).ToList();
            foreach (var item in Enumerable.Range(0, count).OrderBy(_ => _random.Next()).Take(configuration.BonusExtraPickItems).ToList())
            {
                prizes[item] = -2;
            }
            foreach (var item in Enumerable.Range(0, count).Where(item => prizes[item] > 0).OrderBy(_ => _random.Next()).Take(configuration.BonusFailItems).ToList())
            {
                prizes[item] = 0;
            }
            // (The last item's prize a jackpot's, above every other: 102's mega, BonusLastItemPick.)
            if (configuration.BonusLastItemPick > 0)
                prizes[^1] = prizes.Max() + Math.Max(1, state.LastBet);
            // (A coin table's jackpot, its first item's.)
            if (configuration.BonusCoinTableJackpot > 0)
                prizes[0] = configuration.BonusCoinTableJackpot * TotalBet(state);
            return prizes;
        }

        private int Room(MachineConfiguration configuration) => configuration.BonusRooms.Count > 0 ? configuration.BonusRooms[_random.Next(configuration.BonusRooms.Count)] : 0;

        /// <summary>The machine's progressive as it stands (no checkpoints on the way), under each of its ids (none where it has no progressive icons).
        /// A spin's answer passes no checkpoint: its states carry none (null), as the machines read a won jackpot from them (but the
        /// jackpot its icons win, JackpotIconsToWin); the
        /// start's tell each id's jackpot multiplier, where the machine's configuration gives one. A domino path's prizes are told
        /// in both, with the average bet they multiply.</summary>
        private static JToken Progressives(MachineConfiguration configuration, MachineState state, bool spin = false) => configuration.ProgressiveIcons.Count == 0
            ? JValue.CreateNull()
            : new JArray(configuration.ProgressiveIds.Select(id => new JObject
            {
                ["id"] = id, ["active"] = true, ["currentProgress"] = configuration.ProgressiveEmptyIds.Contains(id) ? 0 : BarSteps(configuration, state),
                ["progressiveSize"] = configuration.ProgressiveSize, ["coinsPrizePool"] = configuration.ProgressiveEmptyIds.Contains(id) ? 0 : BarSteps(configuration, state) * state.LastBet,
                ["checkpoints"] = spin && configuration.DominoPrizes.Count == 0 && !JackpotWon(configuration, state, id) ? JValue.CreateNull() : new JArray(configuration.ProgressiveMultipliers
                    .Where(jackpot => !spin && jackpot.Key == id).Select(jackpot => new JObject { ["winType"] = "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE", ["value"] = jackpot.Value })
                    .Concat(spin && JackpotWon(configuration, state, id) ? new[] { new JObject { ["winType"] = "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE", ["value"] = JackpotMultiplier(configuration) },
                        new JObject { ["winType"] = "COLLECT_COINS_PRIZE_POOL", ["value"] = BarSteps(configuration, state) * state.LastBet } } : new JObject[0])
                    .Concat(configuration.DominoPrizes.Select(prize => new JObject
                    {
                        ["winType"] = "COLLECT_AVG_BET_MULTIPLIER_PRIZE", ["value"] = prize.Value, ["coordinate"] = prize.Key, ["averageBet"] = AverageBet(state)
                    })))
            }));

        /// <summary>Whether the last spin won the jackpot of this progressive (MachineConfiguration.JackpotIconsToWin: the first's).</summary>
        private static bool JackpotWon(MachineConfiguration configuration, MachineState state, int id) => state.JackpotWon && id == configuration.ProgressiveIds[0];

        /// <summary>The multiple of the total bet that the jackpot a spin's progressive icons win pays (1 where none is given).</summary>
        private static double JackpotMultiplier(MachineConfiguration configuration) => configuration.ProgressiveMultipliers.GetValueOrDefault(configuration.ProgressiveIds[0], 1);

        /// <summary>The progressive's steps on its bar: round its size, a bar that the last spin's steps filled to its end told full (its
        /// size), as the machines read a full bar, the next step beginning the next bar.</summary>
        private static int BarSteps(MachineConfiguration configuration, MachineState state) =>
            state.BarFull ? configuration.ProgressiveSize : state.Progress % configuration.ProgressiveSize;

        /// <summary>The average total bet of the paid spins since the machine opened (0 before the first).</summary>
        private static double AverageBet(MachineState state) => state.SpinsPaid == 0 ? 0 : (double)state.BetsPaid / state.SpinsPaid;

        private static JObject Feature(int id, double value, string type, int level = 0) => new JObject { ["id"] = id, ["levelId"] = level, ["value"] = value, ["type"] = type };

        private static JArray View(MachineConfiguration configuration, int[] stops)
        {
            return Rows(configuration, configuration.Reels.Select((strip, reel) => Enumerable.Range(0, configuration.Rows)
                .Select(row => strip[(stops[reel] + row) % strip.Count]).ToList()).ToList());
        }

        /// <summary>The icons shown as the client reads them: row by row (viewReels[row][reel]).</summary>
        private static JArray Rows(MachineConfiguration configuration, List<List<int>> view)
        {
            return JArray.FromObject(Enumerable.Range(0, configuration.Rows).Select(row => view.Select(reel => reel[row])));
        }

        private sealed class MachineState
        {
            /// <summary>The paid spins at each bet, the base game's belt's progress (see MachineConfiguration.BeltProgress).</summary>
            public Dictionary<long, int> BeltSpins = new Dictionary<long, int>();
            /// <summary>The progress made at each bet and its bar's length (see MachineConfiguration.ProgressByBet).</summary>
            public Dictionary<long, (int Value, int Size)> ProgressByBet = new Dictionary<long, (int Value, int Size)>();
            public JObject LastSpin;
            public List<List<int>> LastView;
            public JArray LastLines;
            /// <summary>What the last spin paid, while its cloning re-spin is owed.</summary>
            public long? CloningWin;
            /// <summary>The last answer's evaluation goes on: the spin asked next is its round's, free.</summary>
            public bool Proceeding;
            public string MaasRequestGuid;
            public JObject MaasAnswer;
            public long LastBet;
            public int LastBetId;
            /// <summary>A dance board's chips: each one's point, and those that may step.</summary>
            public Dictionary<int, int> ChipPositions = new Dictionary<int, int>();
            public HashSet<int> ChipSteps = new HashSet<int>();
            /// <summary>A dance board's feature that a chip's last throw started (-1: none since a paid spin).</summary>
            public int BoardFeature = -1;
            /// <summary>A board game's token: its field (from 0), and whether it may step.</summary>
            public int BoardPosition;
            public bool BoardStep;
            /// <summary>A board game's quests: each one's task, balance (per unit of total bet) and whether the last spin finished it.</summary>
            public List<(int Task, long Balance, bool Finished)> Quests;
            /// <summary>A dance board's re-spin to play: the reel drawn wild, the multiplier drawn (0: none).</summary>
            public int? WildReel;
            public int WinMultiplier;
            /// <summary>A dance board's special icons' re-spins in play: the special icon landed on each cell (null: none in play).</summary>
            public Dictionary<int, int> SpecialCells;
            /// <summary>The progressive's steps made (its icons shown) since the machine opened.</summary>
            public int Progress;
            /// <summary>The last spin's steps filled the progressive's bar to its end.</summary>
            public bool BarFull;
            /// <summary>The last spin's progressive icons won its jackpot (MachineConfiguration.JackpotIconsToWin).</summary>
            public bool JackpotWon;
            /// <summary>A domino path's dominoes laid since the machine opened, those the last spin laid, and when its time runs out.</summary>
            public List<int> DominoPath = new List<int>();
            public int DominoesLaid;
            public DateTime? DominoesUntil;
            /// <summary>The paid spins' total bets since the machine opened, and how many they are.</summary>
            public long BetsPaid;
            public int SpinsPaid;
            /// <summary>The last spin filled the progressive's bar and opened its mini game.</summary>
            public bool ProgressiveOpen;
            public int FreeSpinsLeft;
            /// <summary>The free spins in play are random ones.</summary>
            public bool RandomFreeSpins;
            public int FreeSpinsTotal;
            public int ReSpinsLeft;
            public int ReSpinsTotal;
            /// <summary>The wins of the re-spins in play so far (a scatter game's: since the scatter's spin).</summary>
            public long ReSpinsAmount;
            /// <summary>The win of the re-spins a free spin gave, its sticky icons' first, while they play (told as CollectedWinSum).</summary>
            public long FreeSpinsCollected;
            /// <summary>The re-spins' sticky icons held (cell: icon, see MachineConfiguration.ReSpinsStickyIcons), their rewards and the
            /// chests' cells that the last re-spin landed, in the order they collect.</summary>
            public Dictionary<int, int> HeldIcons = new Dictionary<int, int>();
            public Dictionary<int, long> HeldRewards = new Dictionary<int, long>();
            public List<int> ChestsOnSpin = new List<int>();
            /// <summary>The re-spins' chips held (cell: its prizes by side, see MachineConfiguration.ReSpinsChips).</summary>
            public Dictionary<int, (long Left, long Right)> Chips = new Dictionary<int, (long, long)>();
            /// <summary>The re-spins' multipliers not yet taken by a chest (cell: value, see MachineConfiguration.ReSpinsMultipliers).</summary>
            public Dictionary<int, int> Multipliers = new Dictionary<int, int>();
            /// <summary>The frames by bet (cell: level, see MachineConfiguration.FrameIcon).</summary>
            public Dictionary<long, Dictionary<int, int>> Frames = new Dictionary<long, Dictionary<int, int>>();
            /// <summary>The frames of the free spins in play (cell: level, see MachineConfiguration.FrameIcon).</summary>
            public Dictionary<int, int> FreeSpinsFrames = new Dictionary<int, int>();
            /// <summary>The cells of the sticky wilds that stand for the free spins or re-spins in play.</summary>
            public List<int> StickyCells = new List<int>();
            /// <summary>The cells won as wilds in the free spins in play (ExtraWildIcon's).</summary>
            public List<int> ExtraWildCells = new List<int>();
            public long FreeSpinsAmount;
            /// <summary>The scatter choice picked for the free spins in play (its index) and their wins' multiplier.</summary>
            public int ScatterChoice;
            public int FreeSpinsMultiplier = 1;
            /// <summary>The orbs each bowl holds, the kind of the free spins the mini game gives (or plays) and their multiplier.</summary>
            public Dictionary<string, int> Orbs = new Dictionary<string, int>();
            /// <summary>The progressions' counts by their keys (see MachineConfiguration.ProgressCheckPoints).</summary>
            public Dictionary<string, int> ProgressCounts = new Dictionary<string, int>();
            public int OrbMode;
            public int Multiplier = 1;
            public bool BonusOpen;
            public List<long> BonusValues;
            /// <summary>The wheel of prizes' six places as they stand (null until first told).</summary>
            public List<JObject> Wheel;
            public int BonusPicksLeft;
            /// <summary>The jackpot wheels' bonus: the wheel to spin next (1 or 2) and the first wheel's wins so far.</summary>
            public int WheelRound = 1;
            /// <summary>222's wheels' bonus: the wheel its pointers stop on next, the pointers lost on the wheels before and its win so far.</summary>
            public int WheelLevel, WheelPointersLost;
            public long WheelWin;
            /// <summary>The ladder's rung reached (see MachineConfiguration.Ladder).</summary>
            public int LadderRung;
            /// <summary>The stones' picks (see MachineConfiguration.Stones): each pick and the buttons' values it told.</summary>
            public List<(int Choice, List<int> Values)> StoneLevels = new List<(int Choice, List<int> Values)>();
            /// <summary>The MAAS wheel's answers so far that sent the player back to it (see MachineConfiguration.WheelCoinsSpinAgain).</summary>
            public int WheelSpinsAgain;
            public List<int> WheelChoices = new List<int>();
            /// <summary>Whether the bonus's next pick is its rooms' (BonusRoomPicks); whether the pick among the scatters won the bonus game in play.</summary>
            public bool BonusRooms, BonusGameWon;
            /// <summary>Whether the bonus's next pick asks for the room it was restored in again (MachineConfiguration.BonusRoomRetold).</summary>
            public bool BonusRoomRetelling;
            /// <summary>The rooms' picks of a bonus that opened in the room picked (BonusRoomPicks); null before.</summary>
            public List<long> RoomPicks;
            /// <summary>The bonus's picks made: the player's choice and the prize it took.</summary>
            public List<(int Choice, int Prize)> BonusPicksMade = new List<(int Choice, int Prize)>();
            /// <summary>Each item's kind (MachineConfiguration.BonusItemKinds), drawn with its prizes.</summary>
            public List<int> BonusKinds;
            /// <summary>A second round's prizes (25's eggs) and whether its pick is the next.</summary>
            public List<long> BonusSecondValues;
            public bool BonusSecondRound;
            /// <summary>The jackpot the bonus's second round won (BonusSecondRoundJackpot), 0 till then.</summary>
            public int BonusJackpot;
            /// <summary>The picks of a bonus with a key's second round, in turn: the item, its prize and whether it was the second round's.</summary>
            public List<(int Choice, long Prize, bool Second)> BonusRoundPicks = new List<(int Choice, long Prize, bool Second)>();
            public long BonusAmount;
        }
    }
}
