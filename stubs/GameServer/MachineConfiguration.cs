// Stand-in data of the game server: a machine's reel configuration (the server's own, which the
// client learns from the start-game response): reel strips of icon ids, visible rows, paylines,
// pay table, bets, the scatter icon and the free spins it gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIns
{
    public sealed class MachineConfiguration
    {
        /// <summary>Each reel's strip of icon ids, read downwards and round.</summary>
        public List<List<int>> Reels = new List<List<int>>();

        public int Rows = 3;

        /// <summary>Each payline as the row it takes on each reel.</summary>
        public List<int[]> Lines = new List<int[]>();

        /// <summary>Per icon id, the line bet's multiple for 1, 2, ... of a kind from the left.</summary>
        public Dictionary<int, int[]> Prizes = new Dictionary<int, int[]>();

        public List<long> Bets = new List<long>();

        /// <summary>The icon that pays nothing on a line and gives free spins when this many or more show anywhere.</summary>
        public int ScatterIcon;

        public int ScattersForFreeSpins = 3;
        public int FreeSpinsWon = 10;

        /// <summary>
        /// The machine's bonus icon, where not 0: a paid spin that shows this many or more of it anywhere opens the machine's
        /// bonus, told as the Bonus cheat tells it (For puts it on the strips of the machines that have one).
        /// </summary>
        public int BonusIcon;
        public int BonusForIcons = 3;

        /// <summary>
        /// Where given, the line counts the start offers (its Line features), each with the player's level that unlocks it; where
        /// not, every line, unlocked.
        /// </summary>
        public Dictionary<int, int> LineLevels;

        /// <summary>Whether the scatters open the machine's scatter game (told as a scatter); where not, they only give free spins.</summary>
        public bool ScatterGame = true;

        /// <summary>Whether scatters that open no scatter game are told as a scatter of type FREE_SPINS, their line a scatter's (the older video slots show their free spins' intro so).</summary>
        public bool FreeSpinsScatter;

        /// <summary>Whether scatters that open no scatter game are told as a scatter of no type (9's older video slot finishes their step and plays the free spins, no intro).</summary>
        public bool PlainFreeSpinsScatter;

        /// <summary>
        /// Whether a round's first free spin shows the scatters again, as the Scatter cheat lays them (the rest of its view drawn),
        /// winning FreeSpinsWon more: added to those left and to the round's total (the older video slots' added spins).
        /// </summary>
        public bool FreeSpinsScattersAgain;

        /// <summary>
        /// Whether the machine's paid spins earn the player experience, each its total bet (the answers' experience multiplier is 1),
        /// toward the next level, 1000 a level (the start's userLevel tells it: Level, PrevLevelExperience, NextLevelExperience, and
        /// NextLevelReward, 1000 coins): a spin that reaches it levels the player up, its answer telling the levels' rewards (rewards:
        /// {Level, Coins}, the coins credited), which the older video slots and the slots' level up read; off, the player stays at level 1.
        /// </summary>
        public bool EarnsExperience;

        /// <summary>A MAAS machine's re-spins: a paid spin that shows this many or more of the icon gives that many re-spins.</summary>
        public int ReSpinsIcon;
        public int ReSpinsForIcons = int.MaxValue;
        public int ReSpinsWon = 3;

        /// <summary>
        /// A MAAS machine's instant win (424's): a paid spin that shows this many or more of the icon wins InstantWinPrize times its
        /// bet at once, told as its InstantWin (the amount) and in its win and the balance.
        /// </summary>
        public int InstantWinIcon;
        public int InstantWinForIcons = int.MaxValue;
        public int InstantWinPrize = 5;

        /// <summary>
        /// A MAAS machine's re-spins' chests (409's: icon id, its kind, BLACK, BROWN...): the answers from the spin that gives re-spins
        /// to the last tell each kind's reward on the re-spins' grid, ChestRewards ({Rewards: [{ChestType, Reward, GridId: GRID_0}],
        /// CollectedChests, CollectedChestsOnSpin}), each the re-spins' wins so far, and the chests held (see ReSpinsStickyIcons) and
        /// those the answer's re-spin landed, each {Position: "line,reel", ChestType, Reward}.
        /// </summary>
        public Dictionary<int, string> ChestKinds = new Dictionary<int, string>();

        /// <summary>
        /// A MAAS machine's re-spins' sticky icons (409's scatters, icon id: its value, and its chests, 0): each that the spin giving
        /// re-spins or a re-spin shows stays on its cell to the last re-spin. A scatter is worth its value times the bet (the start's
        /// ScatIcons tell the value), paid where the spin that gives the re-spins shows it; a chest that a re-spin lands collects, and
        /// its re-spin pays: a BROWN one the scatters held, any other the scatters and the other chests held (the re-spin's BROWN ones
        /// first, then cell by cell, row by row; a chest the spin giving re-spins shows collects nothing).
        /// </summary>
        public Dictionary<int, int> ReSpinsStickyIcons = new Dictionary<int, int>();

        /// <summary>The first re-spins whose views show the sticky icons held no more on their cells (a server that lost them; set by a test).</summary>
        public int ReSpinsStickyIconsLost;

        /// <summary>A MAAS machine's re-spins' own strips (409's), where given: each re-spin's view is drawn from them.</summary>
        public List<List<int>> ReSpinsReels = new List<List<int>>();

        /// <summary>
        /// Whether a MAAS machine's free spin gives re-spins as a paid spin does (409's): they play first, the free spins kept, their
        /// wins and the sticky icons' in the free spins' (AccumulatedWin); then the free spins go on.
        /// </summary>
        public bool FreeSpinsReSpins;

        /// <summary>
        /// A MAAS machine's free spins' giant icon (409's): the reels it covers, each of their cells showing the first one's top icon,
        /// in the free spins and the re-spins they give.
        /// </summary>
        public List<int> FreeSpinsGiantReels = new List<int>();

        /// <summary>The re-spins' mode a MAAS machine's answers tell from the spin that gives them to the last (RespinMode: {Id}, where not 0).</summary>
        public int ReSpinsMode;

        /// <summary>
        /// A MAAS machine's re-spins' chips (414's coins: icon id, the prizes by the lions' sides, left and right): each ReSpinsStickyIcons
        /// icon that is a key here is a chip where it is held, the chips landed taking its prizes in turn, round. The answers from the spin
        /// that gives re-spins to the last tell them (ScatValues: {"reel_REEL_ROW": {left, right}}); the last re-spin pays each chip's prizes
        /// of the sides its mode names (ReSpinsMode 1 the left, 2 the right, 3 both: 367's modes), each times the bet, or where the prize is
        /// a WheelJackpots' id (as 414's start tells its jackpots) that jackpot's multiplier times the bet, in its win.
        /// </summary>
        public Dictionary<int, List<(long Left, long Right)>> ReSpinsChips = new Dictionary<int, List<(long, long)>>();

        /// <summary>
        /// The re-spins' modes played on two grids side by side (409's): each re-spin's view the re-spins' strips drawn twice, the
        /// second grid's reels after the first's; the sticky icons the giving spin shows stand (and pay) on both grids; each grid has
        /// its counter (Id 0 and 1) and its chests' rewards (GridId GRID_0 and GRID_1, WHITE ones GRID_2); a chest collects its own
        /// grid's icons, a WHITE one (after the others) both grids'.
        /// </summary>
        public List<int> TwoGridReSpinsModes = new List<int>();

        /// <summary>
        /// A MAAS machine's re-spins' multipliers (cell on their grids, as ReSpinsStickyIcons' cells are numbered: its value), dealt by
        /// the spin that gives re-spins and told (Multipliers: [{Position: "line,reel", Value}]) from it to the last re-spin, each until
        /// a chest that a re-spin lands on its cell takes it: that chest's reward times its value. 409's re-spins of modes 1 and 3 read them.
        /// </summary>
        public Dictionary<int, int> ReSpinsMultipliers = new Dictionary<int, int>();

        /// <summary>
        /// A MAAS machine's re-spins that gather free spins (455's): each re-spins' sticky icon (see ReSpinsStickyIcons) that is a key
        /// here carries its value, {Type: FreeSpins or Multiplier, Value}. From the spin that gives re-spins to the last re-spin the
        /// answers tell the cells they newly hold (NewStickyIcons: {Positions: ["line,reel"]}), the values of all held (IconValues:
        /// [{Type, Value, Position}]) and the free spins gathered (FsFeatureData: {FsAmount, Multiplier}, the free spins' values
        /// summed, the multipliers' summed on 1); the last re-spin begins those free spins, whose wins are paid times the multiplier
        /// (a free spin's re-spins add them to the free spins left and their total, the free spins' win and multiplier kept).
        /// </summary>
        public Dictionary<int, (string Type, int Value)> ReSpinsIconValues = new Dictionary<int, (string, int)>();

        /// <summary>
        /// Whether a MAAS machine's answers from the spin that gives re-spins to the last tell the cells its sticky icons (see
        /// ReSpinsStickyIcons) newly hold, NewStickyIcons as ReSpinsIconValues' do, where no icon carries a value (424's re-spins read them);
        /// a start while they are under way tells the cells held (PreviousStickyIcons), as 424's start reads them.
        /// </summary>
        public bool ReSpinsNewStickyIcons;

        /// <summary>
        /// A MAAS machine's re-spins' credit icons (442's, set by a test): each sticky icon (see ReSpinsStickyIcons) that is a key here
        /// carries that many hundredths of the bet, told from the spin giving re-spins to the last as the answer's InitialIconValues for
        /// the cells it newly holds and IconValues for all it holds ({Value, Position: "c_REEL_LINE"}, as 442's answers read them).
        /// </summary>
        public Dictionary<int, int> ReSpinsCreditValues = new Dictionary<int, int>();

        /// <summary>
        /// Where not 0, a MAAS machine's re-spins' boost (424's): the answers from the spin that gives re-spins to the last tell each
        /// held sticky icon's cell boosted by this multiplier, BoostFeature ({Multipliers: [{Position: "m_REEL_ROW", Value}]}); it pays nothing more.
        /// </summary>
        public int ReSpinsBoostMultiplier;

        /// <summary>
        /// Where not 0, a MAAS machine's social jackpot (424's): the last re-spin wins it, this many times the bet, told as its
        /// SocialJackpot ({SocialJackpots: [{JackpotId, JackpotWin}]}, which 424's re-spin reads) and paid in the re-spins' win.
        /// </summary>
        public int ReSpinsSocialJackpot;

        /// <summary>
        /// Whether a MAAS machine's start tells its progressions (442's, Milestones: {FreeSpinsProgression, OrangeBowlProgression,
        /// GreenBowlProgression}, which its start's recovery worker restores): told empty, as the stand-in plays none of them.
        /// </summary>
        public bool StartProgressions;

        /// <summary>
        /// A MAAS machine's wild progress by bet (376's): each paid spin asked with a bar's length (activeProgression) moves its
        /// bet's progress one step, told as Progressions: {Items: [{BetValue, Value, Size}]}; the spin that fills it tells the
        /// wilds it sticks on the view's top row, MysteryIconReplacement: {Replacements: {"ROW,REEL": {FromIcon, ToIcon}}}, and
        /// the bet's progress starts again. A progress under way keeps its length, and the start tells the bets' progress so.
        /// </summary>
        public bool ProgressByBet;

        /// <summary>
        /// A MAAS machine's progressions at its start, by their keys: the checkpoints each has passed (ProgressState: {Items: {KEY:
        /// {PassedCheckPoints}}}), as 414's pots show them as it starts; none told where empty.
        /// </summary>
        public Dictionary<string, List<int>> StartProgressState = new Dictionary<string, List<int>>();

        /// <summary>
        /// A MAAS machine's progressions in play, by their keys (414's pots): each ProgressIcon a paid, free or re-spin shows adds one
        /// to every key, counted on from its StartProgressState's last checkpoint; the answer tells the key's checkpoints of these that
        /// the spin passed and all it has passed (ProgressUpdate: {Items: {KEY: {CheckPointsDelta, CheckPointsTotal}}}); none told where empty.
        /// </summary>
        public Dictionary<string, List<int>> ProgressCheckPoints = new Dictionary<string, List<int>>();
        public int ProgressIcon;

        /// <summary>
        /// A MAAS machine's mini game: a paid spin that shows this many or more of the icon opens it (the route it asks
        /// next is miniGame), whose answer gives FreeSpinsWon free spins.
        /// </summary>
        public int MiniGameIcon;
        public int MiniGameForIcons = int.MaxValue;

        /// <summary>
        /// A MAAS machine's free spins' modes (384's): a paid spin's free spins wait on the player's choice of their mode (the
        /// route it asks next is selectFreeSpinMode), whose answer tells the mode chosen and the free spins.
        /// </summary>
        public bool FreeSpinsModeSelection;

        /// <summary>
        /// A MAAS machine's wheel (450's): a paid spin that shows this many or more of WheelIcon starts it (its InitializedWheel:
        /// {Wheel: {WheelName, CurrentCounter, TotalCounter, Wedges: [{WedgeId, Prize: {PrizeType, Value}}]}}, the route it asks next
        /// wheel), whose answer (POST /ID/wheel {requestGUID}) plays it: a wedge drawn (PlayedWheel: {Wheel, WonWedgeId, SelectionId}),
        /// its coins paid (WinInfo: {WinAmount}, AccumulatedWin and WheelAccumulatedWin: {Value}) or its free spins begun (see WheelFreeSpins), the next route spin
        /// or freeSpin.
        /// </summary>
        public int WheelForIcons = int.MaxValue;

        /// <summary>The wheel's wedges, each a coin prize (COIN) of this many bets.</summary>
        public List<int> WheelCoins = new List<int> { 1, 2, 5 };

        /// <summary>
        /// The wheel's free spins' wedges, after its coin wedges: each of its prize type (450's FS_WITH_2_FRAMES, FS_WITH_3_FRAMES,
        /// FS_WITH_5_FRAMES) of this many free spins, which begin as the wheel's answer tells them (FreeSpinWon: {Amount}, FreeSpins,
        /// the next route freeSpin) and play as a scatter's do.
        /// </summary>
        public Dictionary<string, int> WheelFreeSpins = new Dictionary<string, int>();

        /// <summary>
        /// The wheel's jackpot wedges, after its free spins' (JACKPOT, its value the jackpot's id: 450's wheel config's 2, 4, 5), each
        /// paying this many times the bet, which the start tells as its jackpots (Jackpots: {JackpotsInfo: [{JackpotId, Multiplier}]}:
        /// 450's start reads each one's Multiplier as its value, its panel shows it times the bet): the wheel's answer pays it
        /// in its win (WinInfo) and the balance, not in its accumulated win (450's end popup adds the jackpot to that).
        /// </summary>
        public Dictionary<int, long> WheelJackpots = new Dictionary<int, long>();

        /// <summary>
        /// How many of a wheel's answers draw one of its coin wedges and send the player back to it (450's coin prize spins again,
        /// SPIN_AGAIN_WITH_COIN_PRIZE: its next route wheel, which 450's wheel plays again), their coins summed in the next answers'
        /// accumulated win; the answer after them draws among its other wedges (free spins', jackpots') where it has some. None by
        /// default: each answer ends the wheel.
        /// </summary>
        public int WheelCoinsSpinAgain;

        /// <summary>
        /// Where given, the type of each of the wheel's wedges (coins', free spins', jackpots', in that order) as the machine's wheel
        /// names its sectors (405's, 369's wheel): it is asked on the route wheelSpin (a paid spin's next route), and its answer tells
        /// its stop as that wheel reads it, Wheel: {SectorIndex (the wedge), SectorType, WinAmount}, on the field that started it.
        /// </summary>
        public List<string> WheelSectors = new List<string>();

        /// <summary>
        /// A MAAS machine's milestones that each paid spin tells as they stand (Milestones: {NAME: {Total}}), where the machine reads one
        /// the stand-in moves not (450's super wheel meter: at its win, the wheel a spin starts is its super wheel); none told where empty.
        /// </summary>
        public Dictionary<string, int> SpinMilestones = new Dictionary<string, int>();

        /// <summary>
        /// A MAAS machine's milestones' steps that its start tells (MilestonesConfiguration: {NAME: [{Target}]}, the totals that
        /// reach each step; 311's puzzles), where it has no orbs; none told where empty.
        /// </summary>
        public Dictionary<string, List<int>> MilestoneSteps = new Dictionary<string, List<int>>();

        /// <summary>
        /// A MAAS machine's frames and coins (450's), where not 0: each FrameIcon that a paid spin shows frames its cell at the spin's
        /// bet (level 1, one more where framed); each CoinIcon it lands on a frame spreads over the frames joined to it (one step along
        /// a reel or row, as 450's coins spread), each of their cells turned into a coin of CoinValues (icon: its value, told in the
        /// start's ScatIcons), drawn, that pays its value times the bet times its frame's level, the frame taken. The answers tell the
        /// frames by bet (FramesByBetInfo: [{Bet, FramesInfo: [{Position, Level}]}], a spin's with its coins' frames still), a spin's
        /// coins (CoinIconReplacement: [{Position, Replacement: {From, To}}]) and their awards by level (CoinsAward: [{Multiplier, Positions}]).
        /// The free spins' frames are their own, none as they begin: a free spin's frame icons and coins play on them as a paid spin's on
        /// the bet's, its coins paid in the free spins' win, the frames staying; told as FramesFreeSpins: {Initial: {FramesInfo}, the
        /// frames as it began, Update: {FramesInfo}, as it leaves them}, the bet's frames as they stand beside them.
        /// </summary>
        public int FrameIcon;
        public int CoinIcon;
        public Dictionary<int, int> CoinValues = new Dictionary<int, int>();

        /// <summary>
        /// A MAAS machine's random feature of double paying symbols (442's), where not 0: each paid spin plays it on this icon (told as its
        /// RandomFeature: {FeatureId: 2} and DoublePaySymbol: {IconId}), the lines of the icon paid twice in its win.
        /// </summary>
        public int DoublePayIcon;

        /// <summary>
        /// A MAAS machine's other random features (442's), each where set, on a paid spin that has cells for it, the view told as drawn
        /// (the machine turns the cells): its full reel wilds (FullReelWilds: the reels that show WildIcon, RandomFeature {FeatureId: 1};
        /// paid as drawn, as the stand-in's lines take no wild for another icon), its scattered random wilds (ScatteredRandomWilds:
        /// SurpriseWilds cells drawn as the Wild cheat's and paid as WildIcon; FeatureId 3 and WildsReplacement: {WildsPositions:
        /// ["x_REEL_ROW"]}) and its low icons' replacement (LowIconsReplacement: the LowIcons it shows paid as this icon; FeatureId 5
        /// and LowToHighIconReplacement: {ToIconId}).
        /// </summary>
        public bool FullReelWilds, ScatteredRandomWilds;
        public int LowIconsReplacement;
        public List<int> LowIcons = new List<int>();

        /// <summary>The features the server tells beside each result, by trigger type (a denomination's bet ids, DENOMINATION).</summary>
        public Dictionary<string, List<object>> Features = new Dictionary<string, List<object>>();

        /// <summary>
        /// A progressive (id 0) that the server tells beside each result, where icons are given: each of them that a spin
        /// shows moves it on by one, round its size (a spin whose icons fill its bar to its end tells it full: its size, as
        /// the machines read a full bar); its prize pool is the line bet for each step made.
        /// </summary>
        public List<int> ProgressiveIcons = new List<int>();

        /// <summary>The starts (and states) of the machine that the server refuses (503, "unavailable") before it answers one.</summary>
        public int StartsRefused;
        public int ProgressiveSize = 10;

        /// <summary>The ids the progressive is told under (one state each, all of them as it stands).</summary>
        public List<int> ProgressiveIds = new List<int> { 0 };

        /// <summary>The ids among them told empty (no steps, no prize pool): a panel whose own icons the spins do not bring (97's free spins' orbs).</summary>
        public List<int> ProgressiveEmptyIds = new List<int>();

        /// <summary>
        /// A progressive's jackpot by its id: the multiple of the total bet that the start's states tell as its checkpoint
        /// (COLLECT_TOTAL_BET_MULTIPLIER_PRIZE: machine 184's counters show the prize pool and the total bet that many times).
        /// </summary>
        public Dictionary<int, double> ProgressiveMultipliers = new Dictionary<int, double>();

        /// <summary>
        /// When above 0: a paid spin that shows at least this many of ProgressiveIcons wins the jackpot of the first of
        /// ProgressiveIds (machine 113's doubloons): its state tells it by its checkpoints (COLLECT_TOTAL_BET_MULTIPLIER_PRIZE: its
        /// ProgressiveMultipliers' value, 1 where none; COLLECT_COINS_PRIZE_POOL: its prize pool), and the spin pays the total bet
        /// that many times and the pool beside its lines' win.
        /// </summary>
        public int JackpotIconsToWin;

        /// <summary>
        /// When above 1: the answers tell the game's stage (gameStage), from 0, which each filling of the progressive's bar
        /// (ProgressiveSize of its icons shown) moves on by one, round this many (machine 184's stages, each with its jackpots).
        /// </summary>
        public int GameStages;

        /// <summary>
        /// When not 0, the mini game that a full progressive opens (machine 54's progressive game): a spin whose icons
        /// fill the progressive's bar names it as a scatter of this id, with the full bar's prize pool as its base win
        /// (minigamePoolSize), and opens it as the bonus; the start's last spin names it while it is open.
        /// </summary>
        public int ProgressiveMiniGameId;

        /// <summary>
        /// When true, the mini game that a full progressive opens is the machine's progress panel's bonus, which the panel
        /// asks for itself after the spin (machine 110's): the spin names its id but not as a scatter.
        /// </summary>
        public bool ProgressivePanelBonus;

        /// <summary>
        /// When above 0, a domino path beside the progressive (machine 164's panel): each step of the progressive (its icons
        /// shown) lays a domino, drawn of this many (164's double-six set, 28), on the path, which the answers tell as
        /// DOMINO_FEATURE: the path since the bar last filled (dominoPath) and the last spin's dominoes (generatedValues); with
        /// the feature's time left, PROGRESS_FEATURE_TIMER (its seconds: an hour from the machine's first answer; invented).
        /// </summary>
        public int Dominoes;

        /// <summary>
        /// A domino path's prizes (164's paths' ends): by the progressive's step (round its size) the multiple of the average
        /// bet (the paid spins' total bets since the machine opened, averaged) paid by a spin whose steps stop on it; the
        /// progressive's states, the start's and the spins', tell each as a checkpoint (COLLECT_AVG_BET_MULTIPLIER_PRIZE:
        /// its coordinate, its multiple as its value, the average bet as averageBet).
        /// </summary>
        public Dictionary<int, int> DominoPrizes = new Dictionary<int, int>();

        /// <summary>
        /// The rooms a machine's bonus opens in (its bonus game's levels by the ids the server gives them: 190's pick game's
        /// 18 and 19); where given, a spin that opens the bonus names the room the server draws of them (bonusChoosenRoom),
        /// as the start's last spin then does.
        /// </summary>
        public List<int> BonusRooms = new List<int>();

        /// <summary>
        /// Whether the bonus's answers tell its prizes as a table (bonusPrizeMessages: each prize's id, coins), each pick's
        /// prize by its id in icons and its coins in bonusGamePrizes, with the picks made so far (190's pick game reads them
        /// so; the others read icons as the prizes' values).
        /// </summary>
        public bool BonusPrizeTable;

        /// <summary>
        /// The type each prize of that table tells: Money unless given; 231's picks read EXTRA_FREE_SPIN (a free spin each, as
        /// ScatterChoices of one free spin gives it), KEY_FOR_FREE_SPIN and TICKETS.
        /// </summary>
        public string BonusPrizeType = "Money";

        /// <summary>With BonusPrizeTable, a pick's answer tells its prize by its id in the table (levelAmount), its item's, as 214's
        /// picks read it.</summary>
        public bool BonusPrizeIdTold;

        /// <summary>
        /// Whether the bonus's prizes are coins, each a multiple of the last total bet, told as a table (bonusPrizeMessages: each
        /// prize's id, CoinRef and CoinsPrize, its multiple), with the prize a pick won by its id (winningSet) and those of the
        /// items not picked yet, in their order (icons): 200's pick game reads them so.
        /// </summary>
        public bool BonusCoinTable;

        /// <summary>With BonusCoinTable, where not 0, its first item holds the jackpot (200's JackpotRef; invented: no file tells which item): told
        /// with this multiple of the total bet as its Multiplier, paid so.</summary>
        public int BonusCoinTableJackpot;

        /// <summary>
        /// Where given, the bonus is a collect game (51's) of these items, each one's free spins (0: a coins item), told as its
        /// additionalIcons, its coins prizes drawn as its values: each pick reveals an item (the server's draw, told as its
        /// levelAmount, the picks' as icons), and the game ends as one is revealed a third time (BonusFinishedState; 51 reads
        /// Completed): a free spins item's are won (told as its amount, added to those left), a coins item's prize is paid (its
        /// totalWin).
        /// </summary>
        public List<int> BonusCollectItems = new List<int>();

        /// <summary>
        /// Where given, the bonus is a pick of free spins prizes (177's): each prize's free spins and multiplier, told as its
        /// bonusFreeSpinsPrizeMessages (ids from 1, type BONUS_FREE_SPINS); each of its BonusPrizes items holds one of them,
        /// drawn (told by id as icons), a pick reveals its item's (levelAmount), and the game ends as one prize is revealed a
        /// third time (BonusFinishedState; 177 reads FINAL_LEVEL_COMPLETED) with its free spins won (added to those left) and
        /// their multiplier; it pays no coins (amount 0, unless BonusFreeSpinsAmount).
        /// </summary>
        public List<int[]> BonusFreeSpinsPrizes = new List<int[]>();

        /// <summary>
        /// With BonusFreeSpinsPrizes, the pick's answers tell the free spins won (0 before the end) as their amount, as 182's bugs
        /// read it; its prizes are told as bonusPrizeMessages too, and the items not picked yet as bonusMaxLevel (its picks left).
        /// </summary>
        public bool BonusFreeSpinsAmount;

        /// <summary>
        /// Where given, the bonus is a pick of jackpot tiers (156's), played as BonusFreeSpinsPrizes' pick: each tier's jackpot
        /// is its multiple of the last line bet, told as the answers' values (their fixed parts, bonusGamePrizes, none), the tiers
        /// by id from 1; the tier revealed a third time pays its jackpot (amount and totalWin).
        /// </summary>
        public List<int> BonusJackpotTiers = new List<int>();

        /// <summary>
        /// Where given, the bonus is a pick of this prize table (184's, 213's): each prize's type and multiplier, told as
        /// bonusPrizeMessages (ids from 1); each of BonusPrizes items holds one of them, drawn, and BonusPicks picks are given.
        /// A pick reveals its item's (winningSet; the picks' so far as icons) and takes a pick: a Points or JACKPOT prize gives
        /// one back (184's additional picks, 213's jackpot icon), any other pays its multiplier times the average bet
        /// (averageBet). The picks left are told as bonusMaxLevel; the game ends once none (or no item) is left
        /// (BonusFinishedState), its last answer telling the prizes of the items not picked as its values, its win paid then. Its
        /// restore (Play) tells the picks made before (RESTORE_ICONS their prizes, USER_CHOISE_IN_NEW_LEWEL their items).
        /// </summary>
        public List<(string Type, double Multiplier)> BonusPickPrizes = new List<(string Type, double Multiplier)>();

        /// <summary>With BonusPickPrizes, the last answer tells the items not picked as its icons too (184's board revealed).</summary>
        public bool BonusPickBoardRevealed;

        /// <summary>
        /// A dance board (212's): the feature id of each of its points round the board (-1: none); none where empty. Its
        /// chips, one a step icon, start on its first point; a spin that shows a chip's icon gives it a step, and its dice
        /// throw (the bonus route, the chip's id as the selection) moves it on one to six points, the server's draw, and
        /// starts the feature of the point it reaches: the bonus where DanceBoardBonuses holds it, in a room drawn as a
        /// spin's bonus's (the last spin tells the room, not itself as a bonus: the board's feature). The answers tell the board as the DANCE_BOARD feature (the last bet's), with the feature the last
        /// throw started while its re-spins or bonus go on (FeatureIdToStart; -1: none), which the machine restores at a start.
        /// </summary>
        public List<int> DanceBoard = new List<int>();
        public List<int> DanceBoardStepIcons = new List<int>();
        public List<int> DanceBoardBonuses = new List<int>();

        /// <summary>
        /// A board game (200's): each field's prize round the board, its type (COINS_MULTIPLIER, QUEST, FREE_SPINS, BONUS_GAME) and
        /// value (the coins' multiple of the total bet, the quest's id, the free spins, the bonus game's id); none where empty. The
        /// answers tell its fields as the book's first page (BOOK) and its token as MONOPOLY (its field, from 1, and whether a step
        /// is left); the token starts on the first field. A spin that shows BoardDiceIcon on each of BoardDiceCells (reel, row)
        /// gives a step, and its dice throw (the bonus route, with no bonus open) moves the token on one to six fields, the
        /// server's draw, and collects the field reached (its card): coins fields pay their coins, free spins fields give their
        /// free spins (the spins asked next, the collect's freeSpinsCount), a bonus field opens its bonus game (its id the
        /// collect's bonusGameId); quest fields pay their quest's balance (QuestIcons).
        /// </summary>
        public List<(string Type, double Value)> Board = new List<(string Type, double Value)>();
        public int BoardDiceIcon;
        public List<(int Reel, int Row)> BoardDiceCells = new List<(int Reel, int Row)>();

        /// <summary>
        /// A board game's quests (200's): each quest's icon, by the quest's id (its index); none where empty. Each quest has a
        /// task, the first QuestTask: 1, its icon on one of BoardDiceCells (the hotspots); 2, WildIcon on one; 3, every quest's
        /// icon on one reel. A spin that does a quest's task finishes it: its prize, QuestPrize, goes into its balance (both per
        /// unit of total bet) and its next task is the next of the three, round. The answers tell the quests as QUEST_FEATURE
        /// (no pool: 0), and a board's quest field (its value the quest's id) pays the quest's balance times the total bet,
        /// which empties it.
        /// </summary>
        public List<int> QuestIcons = new List<int>();
        public int QuestTask = 1;
        public int QuestPrize = 5;

        /// <summary>
        /// A wheel of prizes (machine 197's), told beside each result as its WHEEL feature: six places, the first the one
        /// leaving, each a prize of these (Type Coins, FreeSpins or Jackpot, its value, and whether it shows as a mystery,
        /// which the machine's mini game reveals) and whether the spin won it. Each paid spin moves the wheel on one place,
        /// the prize entering the server's draw of these; a paid spin that shows WheelIcon on a reel wins the prize at that
        /// reel's place (reel r: place r + 1; invented: no file tells how a place is won): coins and a jackpot pay their value
        /// times the total bet, beside the spin's win (a jackpot's value its tier, 25, 50 or 250 in 197's: its progressive's
        /// multiplier, where the machine's progressives tell one); free spins give that many, the spins asked next.
        /// </summary>
        public List<(string Type, double Value, bool Mystery)> WheelPrizes = new List<(string Type, double Value, bool Mystery)>();
        public int WheelIcon;

        /// <summary>
        /// A dance board's features that give a re-spin (212's), started where its dice reach a point of one: a wild reel
        /// (DanceBoardWildReels: the server draws a reel, which the game's state tells as the active game zone with one
        /// re-spin left, and that re-spin shows WildIcon down it) or a multiplier (DanceBoardMultipliers: the re-spin's lines
        /// pay one of DanceBoardWinMultipliers times, the server's draw, told as its WIN_MULTIPLIER feature, the others before it and
        /// the one won last). The re-spin is the spin asked next, free. A dance board's re-spins tell their win since the
        /// first, as ScatterReSpins' do (the last spin, as the throw gives them, tells them left and their win so far, none).
        /// </summary>
        public List<int> DanceBoardWildReels = new List<int>();
        public List<int> DanceBoardMultipliers = new List<int>();
        public List<int> DanceBoardWinMultipliers = new List<int> { 2, 3, 5 };

        /// <summary>
        /// A dance board's features that give re-spins of special icons (212's): the game's state tells DanceBoardReSpinsWon
        /// re-spins and the prize tiers (SPECIAL_ICONS_WIN: each tier's count of special icons, its prize that many line bets
        /// twice over); each re-spin shows, on each cell with no special icon yet, one of SpecialIcons (the server's draw, one
        /// time in two) or BlankIcon, those landed staying for the re-spins left (told as the restored icons, row by row).
        /// The last (or the one that fills the view) pays the highest tier reached, told as won.
        /// </summary>
        public List<int> DanceBoardReSpins = new List<int>();
        public int DanceBoardReSpinsWon = 3;
        public List<int> SpecialIcons = new List<int>();
        public int BlankIcon;
        public List<int> SpecialIconTiers = new List<int> { 5, 10, 15 };

        /// <summary>The picks a bonus game gives before it closes.</summary>
        public int BonusPicks = 1;

        /// <summary>
        /// When not empty, the bonus is two jackpot wheels spun in turn (162's): the first wheel's sectors, each what it wins
        /// (the answer's winningSet): 0 free spins (FreeSpinsWon, which end the bonus), 1 to 5 that jackpot, -N the second
        /// wheel for jackpot N, whose sector (one of JackpotWheelMultipliers) pays it that many times over and turns play back
        /// to the first wheel. A jackpot pays its ProgressiveMultipliers' multiple (by its id) of the total bet. Each spin tells
        /// the sector the server draws (userSelection), the wheel to spin next (bonusRound: 1 or 2), the first wheel's wins so
        /// far (userChoices), its own prize (levelAmount) and the bonus's whole win (totalWin, amount); the bonus ends once
        /// BonusPicks spins of the first wheel are played (the last one's second wheel too, where it leads there); the game's state
        /// then tells its last spin's bonus played (bonus false), with the free spins won, as 162 asks it as its bonus ends.
        /// </summary>
        public List<int> JackpotWheel = new List<int>();
        public List<int> JackpotWheelMultipliers = new List<int>();

        /// <summary>
        /// The progressive whose jackpot the sector the server draws of the machine's wheel wins (177's platinum, 6; 0: none): the
        /// bonus's answer tells it won (jackpotWon) and its sectors' prizes in coins, the drawn one the jackpot's, negative, and
        /// pays it: the total bet times its ProgressiveMultipliers' value and its prize pool.
        /// </summary>
        public int WheelJackpot;

        /// <summary>
        /// When not empty, the bonus is two wheels spun in turn (153's): the first wheel's sectors, each what it wins (levelAmount):
        /// N above 0 the reels' win N times over, -N N free spins, 0 the second wheel, whose sectors (PrizeWheelJackpots) name the
        /// jackpot (its id) paid beside the reels' win, its ProgressiveMultipliers' multiple of the total bet. The reels' win is a
        /// random multiple of the line bet drawn as the bonus starts (bonusGamePrizes); each answer tells both wheels' sectors
        /// (icons), the wheel spun (bonusLevel 1 or 2), the sector the server draws (userSelection) and the whole win (totalWin),
        /// paid as the bonus ends. Its restore (Play) tells the first wheel's sector (USER_CHOISE_IN_NEW_LEWEL), once it turned.
        /// </summary>
        public List<int> PrizeWheel = new List<int>();
        public List<int> PrizeWheelJackpots = new List<int>();

        /// <summary>
        /// When not empty, the bonus is a ladder of these rungs (118's), each rung's prize its multiple of the last bet, told as
        /// the answers' icons (the first, the foot, where the game starts). Each pick of its two buttons draws the picked one's
        /// move of LadderMoves (N above 0: N rungs up; -N: N up, then collect; 0: collect; invented: no file tells the draw),
        /// the other's told as values; the answer tells the rungs climbed (levelAmount, negative where it collects) and the rung
        /// reached (bonusLevel). A collect, or the top reached, ends it (BonusFinishedState) and pays the rung's prize (totalWin).
        /// </summary>
        public List<int> Ladder = new List<int>();
        public List<int> LadderMoves = new List<int>();

        /// <summary>
        /// When not empty, the bonus is a path of these stones (60's), each stone's prize its multiple of the last bet, told by the
        /// start as values, each times StonesMultiplier (as multiplayer, over a winningSet of 1; invented). Each pick of BonusPrizes
        /// buttons tells each button's move, drawn of StoneMoves, as values (invented: no file tells the server's draw), the picked
        /// one's the stones it moves on, 0 a collect that ends it (Lose) paying the stone reached; a move past the last stone opens
        /// the last pick, whose buttons' values (drawn so) are multipliers: its pick ends it (BonusFinishedState), paying the last
        /// stone's prize times the picked one's (totalWin; amount the same times StonesMultiplier, over the last bet). Its restore
        /// (Play) tells each pick's values as savedDataByLevels, the picks as userChoices and the stone reached's prize, times
        /// StonesMultiplier, as bonusWinSum.
        /// </summary>
        public List<int> Stones = new List<int>();
        public List<int> StoneMoves = new List<int>();
        public int StonesMultiplier = 10;

        /// <summary>
        /// When not 0, the bonus is a board of BonusPrizes tiles, this many picks of them (53's), then a pick of its five suspects.
        /// Each tile's pick pays its coins (levelAmount; the running win as amount), telling the picks left as failsCount (the start
        /// too; a tile of nothing, BonusFailItems, a diamond, gives three picks more, as 53 reads it), the tiles' prizes as values and the tiles picked as icons. The suspects' pick ends it (ExtraPicked): the guilty one
        /// is drawn (invented: no file tells the server's rule), told as multiplayer SuspectsMultiplier where picked, else 1, and
        /// the suspects as values (1 each not guilty); its totalWin is the running win times that, the rest paid then. Its restore
        /// (Play) tells the tiles picked (RESTORE_ICONS) and their prizes (RESTORE_CHOISES), in turn; with BonusLevelsRestored, its win
        /// is paid whole as it ends.
        /// </summary>
        public int SuspectsPicks;
        public int SuspectsMultiplier = 2;

        /// <summary>The name the machine's server gives a bonus that is over.</summary>
        public string BonusFinishedState = "Finished";

        /// <summary>The name the machine's server gives a bonus under way (25's names its end Bonus).</summary>
        public string BonusPlayingState = "Bonus";

        /// <summary>
        /// When not 0, the pick of this number wins a key (its prize 0, whichever item it takes): a second round of
        /// BonusSecondRoundPrizes prizes opens (25's eggs, told as the answers' values), whose one pick pays its prize and
        /// takes no pick of the first round's; the bonus ends once both are played. Its restore (Play) tells the picks made
        /// before (RESTORE_ICONS and RESTORE_CHOISES the first round's prizes and items, BONUS_ROUND and ADDITIONAL_ITEMS the
        /// second's, USER_CHOISE_IN_NEW_LEWEL whether the last key's round is played).
        /// </summary>
        public int BonusKeyPick;
        public int BonusSecondRoundPrizes = 4;

        /// <summary>
        /// When not 0, the key's second round's pick wins its jackpot (25's chicken egg), whichever item it takes: its prize is
        /// this multiple of the total bet, which that item then holds among the round's prizes; the bonus's answers tell the
        /// multiple as their jackpot from then on, its restore's too (0 before, and where none is won).
        /// </summary>
        public int BonusSecondRoundJackpot;

        /// <summary>
        /// When not 0, that many of the bonus's items (the server's draw of places) hold two extra picks instead of coins (91's
        /// tiles, 105's oil), told as -2 among its values (icons) and as the levelAmount of the pick that reveals one, which pays nothing.
        /// </summary>
        public int BonusExtraPickItems;

        /// <summary>Where not 0, that many other items hold nothing (a fail, 0), and the first picked ends the game (97's jars, invented; in a
        /// game of rooms, BonusRoomPicks, the room's items: 34's cats, the room's one fail).</summary>
        public int BonusFailItems;

        /// <summary>Whether a pick's answer tells the pick's own prize as its values (34's cats read values[0] so, a win where above 0, as their restore replays each pick).</summary>
        public bool BonusPickValueTold;

        /// <summary>Whether a pick's answer tells as its values the divisions 14's pink-o-meter climbs: one where it wins, none where it fails
        /// (invented: how far a door climbs is the server's).</summary>
        public bool BonusPickDivisions;

        /// <summary>Whether the bonus's answers tell the picks made as their userChoices, none on a new game's start (14's fences read their count as
        /// the rounds played; the stand-in's default tells the pick alone, a start's too).</summary>
        public bool BonusChoicesMade;

        /// <summary>Where given, a spin that gives the bonus tells its lobby's rooms (bonusLobbyInfo): each the level it opens from, the progress
        /// that opens it and the player's progress towards it (14's lobby locks a room short of either; invented: the rooms' terms are the server's).</summary>
        public List<(int Level, int Term, int Progress)> BonusLobbyInfo = new List<(int Level, int Term, int Progress)>();

        /// <summary>The picks, by their number from 1, that fail whichever item they take (nothing paid, its item told as 0 among the answer's values
        /// and icons: 33's fake jewels, 28's falls; invented: no file tells which item the server makes a fail); each takes a pick as any other.</summary>
        public List<int> BonusFailPicks = new List<int>();

        /// <summary>Where not 0, the pick of this number wins the last item's prize, whichever item it takes, a jackpot's, above every other (102's mega
        /// jackpot, its third wheel's last sector; invented: no file tells the server's draw).</summary>
        public int BonusLastItemPick;

        /// <summary>
        /// Where given, each of the bonus's items holds a kind, drawn of these as its prizes are (107's ingredients; invented): the
        /// answers tell the kinds of the picks made, in turn, as additionalIcons, and each item's as its zIcons' type.
        /// </summary>
        public List<int> BonusItemKinds = new List<int>();

        /// <summary>
        /// With BonusItemKinds, a pick's answer tells the picked item's kind as its last zIcons' value while the bonus is open, and
        /// every item's kind as its values once it ends (43's coins, bones and maracas; invented).
        /// </summary>
        public bool BonusKindsTold;

        /// <summary>With BonusItemKinds, where not -1, the kind whose picks multiply the prizes (107's buns, 0; invented): each pick pays its prize
        /// times the picks of that kind made so far, its own included (none before the first), told as multiplayer (its levelAmount the prize).</summary>
        public int BonusMultiplyingKind = -1;

        /// <summary>
        /// Where given, the bonus is 222's wheels (invented): their prizes, twelve a wheel (a prize's type as its sectors name it, WinCoins
        /// a multiple of the last bet, told as totalbet, and its value), told as WheelStates; a pick stops its three pointers on prizes of the first wheel,
        /// drawn (told as its values), whose coins are paid; the pointers stopped on a Jackpot go on to the next wheel (bonusLevel), the others lost,
        /// and the bonus ends (BonusFinishedState) where none goes on, or on the third wheel (invented: its Jackie jackpot, past it, is not drawn).
        /// </summary>
        public List<(string Type, double Value)> BonusWheels = new List<(string Type, double Value)>();

        /// <summary>
        /// Whether the bonus's restore (Play) tells the picks made before in turn, their items as userChoices and their prizes as icons (105's);
        /// where it opened in a room (BonusRoomPicks, 91's), their items as icons and prizes as values, with the room picked (NUMBER_OF_ROOM) and
        /// the rooms' picks (FAILS) as its additionalValues.
        /// </summary>
        public bool BonusPicksInTurn;

        /// <summary>The prizes a bonus game holds (at least three, and one for each pick).</summary>
        public int BonusPrizes = 3;

        /// <summary>Whether the bonus's prizes are each a different one (up to ten: 9's thimbles, each prize a colour of its cups; 23's safes, each pick's safe the one of its value).</summary>
        public bool BonusPrizesDistinct;

        /// <summary>Whether a pick's answer tells its own prize as its amount, not the bonus's win so far (30's characters, each found by its prize).</summary>
        public bool BonusAmountPerPick;

        /// <summary>
        /// When not 0, the server draws the prize a pick wins from this many first prizes (a wheel's
        /// stop: the sector it names as the pick) instead of giving the prize the player picked.
        /// </summary>
        public int BonusDrawnFrom;

        /// <summary>
        /// When true, the bonus game is lost on its last pick: that pick wins nothing and the prizes the picks before it won are
        /// taken back (a wheel of one pick stops on no prize); its answer tells the game's total (totalWin) 0, its running win
        /// (amount) still the prizes won before.
        /// </summary>
        public bool BonusLost;

        /// <summary>
        /// When not 0, the mini game (the machine's scatter or bonus game: a wheel, a pick) that a spin opening its scatter
        /// or bonus names by this id (its minigameId); its free spins' mode is then the game's to pick (-1).
        /// </summary>
        public int MiniGameId;

        /// <summary>
        /// When not 0, the re-spins that a scatter's mini game gives (its choices reveal re-spins, coins none): the scatter's
        /// spin tells this count of them as its re-spins left and its scatter as the mini game's, and the spins that follow
        /// are its re-spins, free, each telling those left and the win since the scatter's spin, its own included, as its win
        /// (each spin paying its own; the last tells their whole win, which the re-spins slots' footer sender tells once, and
        /// which 200's re-spins' win popup and 212's re-spins' feature read as their win).
        /// </summary>
        public int ScatterReSpins;

        /// <summary>
        /// When not 0, the Respin cheat's spin begins this many re-spins directly (told as its re-spins left, reSpinCount, with no
        /// scatter), and the spins that follow are those re-spins, free, each telling those left and the win since the cheat's
        /// spin, its own included, as ScatterReSpins' do (machines 104's, 106's, 200's).
        /// </summary>
        public int CheatReSpins;

        /// <summary>The free spins' mode told on the spin that wins free spins and on each of them (machine 92's sticky free spins: 1).</summary>
        public int FreeSpinModeId;

        /// <summary>
        /// When not 0: a win with this icon on the cloning reel is followed by the magician's re-spin, the spin asked
        /// next (free): the spin's view again, that icon turned into the magician and Clones cells into copies of the
        /// first win line's icon, paid as a whole (machine 83's magician).
        /// </summary>
        public int CloningIcon;

        public int CloningReel;
        public int CloningMagician;
        public int Clones;

        /// <summary>
        /// When not 0, the MAAS start tells the prize belts (a machine's prize bar: base game's, free spins' and super free
        /// spins') of this many coin prizes each, at positions 1 on, the line bet's multiple by position (machine 421's).
        /// </summary>
        public int BeltPrizes;

        /// <summary>
        /// Whether a MAAS spin's scatters win the coin prizes of the belts (BeltPrizes) over their reels (machine 421's): a reel's
        /// the prize at its place past the belt's progress (untold, so 1: reel 0 position 1), told once as the answer's
        /// BeltAwards ([{PrizeType, Multiplier, Position}]), each scatter on the reel paid its multiplier times the bet in the win
        /// (a paid spin's progress, see BeltProgress).
        /// </summary>
        public bool BeltAwards;

        /// <summary>
        /// Whether the base game's prize belt moves one prize a paid spin at its bet (machine 421's): the MAAS start and spins tell its
        /// progress (BgBeltsByBet: {BeltsProgress: [{Bet, CurrentPosition}]}, the paid spins at the bet modulo the belt's length, plus 1),
        /// from which a paid spin's BeltAwards are the prizes over the scatters' reels.
        /// </summary>
        public bool BeltProgress;

        /// <summary>
        /// When not 0, the MAAS answers tell an award zone (the square of this many rows and reels where landing coins and
        /// scatters count), drawn anew at each paid spin (machine 417's).
        /// </summary>
        public int AwardZoneSize;

        /// <summary>
        /// A MAAS machine's extra re-spin icon (417's), where not 0: each that a re-spin lands in its award zone wins one more re-spin,
        /// its cell told in the answer's ReSpinReTrigger payload ("line,reel"); those out of the zone win none.
        /// </summary>
        public int ExtraReSpinIcon;

        /// <summary>
        /// A MAAS machine's award zone's cash icons (417's) and their values (told in the start's ScatIcons): each that a re-spin
        /// shows in its award zone is collected at its checkpoint (its CollectLocations, "line,reel") and pays its value percent of
        /// the bet in the re-spin's win.
        /// </summary>
        public Dictionary<int, int> AwardZoneCashIcons = new Dictionary<int, int>();

        /// <summary>Whether a MAAS spin tells its bet as {Value, Mode}, as the start does (machine 421's spins read it so; the others its value).</summary>
        public bool TypedSpinBet;

        /// <summary>The cells the Wild cheat turns into WildIcon after the stop (told as the answer's wild positions, row by row; machine 105's surprise wilds); 0: none.</summary>
        public int SurpriseWilds;
        public int WildIcon;

        /// <summary>
        /// Whether the Wild cheat's surprise wilds are the spin's random wilds: the view told shows WildIcon on their cells, and the
        /// spin tells randomWilds (machine 35's flipping wilds).
        /// </summary>
        public bool RandomWilds;

        /// <summary>When not 0: each free spin draws this many surprise wilds as the Wild cheat does, off the sticky wilds' cells (machine 48's goblin's wilds).</summary>
        public int FreeSpinsRandomWilds;

        /// <summary>
        /// When not 0: the icon a free spin turns into WildIcon where it shows (machine 12's cannons fire at 3), paid so; those
        /// cells stay wilds for the free spins left, which pay them so whatever they show and tell each cell's status, row by row
        /// (extraIconsStatus: 2 where won as a wild in a free spin before, 0 elsewhere).
        /// </summary>
        public int ExtraWildIcon;

        /// <summary>
        /// When not 0: the Respin cheat gives this many random free spins (machine 3's respins): no scatter shows, the spin
        /// tells them as a scatter that opens no game, and it and each of them tell randomFreeSpins.
        /// </summary>
        public int RandomFreeSpins;

        /// <summary>
        /// When not empty: the scatter game's choices (machine 18's safes), each its free spins and their multiplier. A pick
        /// gives the chosen one's free spins, whose wins pay its multiplier times, and no coins; the answer tells every choice as
        /// a feature (freeSpins, freeSpinsMultiplier) and as the game's choices (FreeSpinCount: 174's selector); the free spins
        /// tell the pick (lastScatterChoose) and the multiplier; the scatter that opens it is a MINI_GAME's.
        /// </summary>
        public List<int[]> ScatterChoices = new List<int[]>();

        /// <summary>
        /// Whether the scatter game is a pick among the scatters shown (the selectable video slots' pick round): the scatters'
        /// win line is told as a scatter's (scatter), and the game holds a prize for each scatter, the picked one paid.
        /// </summary>
        public bool ScatterPicks;

        /// <summary>
        /// Whether that pick pays every scatter's prize, not the picked one's alone (22's and 23's slots pick the first themselves,
        /// show each scatter's prize and take their sum as the win).
        /// </summary>
        public bool ScatterPaysAll;

        /// <summary>
        /// Whether the bonus tells its items' prizes (zIcons) only on the answer that ends it, the reveal of the items not picked:
        /// 19's game reads a start that tells them as a bonus under way.
        /// </summary>
        public bool BonusRevealedAtEnd;

        /// <summary>Whether the bonus tells no zIcons at all (3's UFOs read them as a fuel ship's neighbours, which a pick of another ship has none of).</summary>
        public bool BonusZIconsUntold;

        /// <summary>Where above 0, the answer that ends the bonus tells that many icons, each place's prize in turn (9's swords read all 18 as their end).</summary>
        public int BonusEndIcons;

        /// <summary>Whether the bonus is three of a kind (9's rabbits, 14's panthers): every pick the first prize, each pick's answer telling the places
        /// picked so far as its icons, the one that ends it every place's prize (BonusEndIcons places), the picked ones the first prize, the others
        /// the other prizes in turn, three each (invented: which place holds which prize is the server's).</summary>
        public bool BonusMatchThree;

        /// <summary>Where above 0, the bonus's first pick hits 3's fuel ship: its answer tells that many places after it (its neighbours, in turn) as
        /// zIcons, each its place and prize, destroyed with it, their prizes paid with its own (invented: which ship is the fuel ship and what it hits
        /// is the server's).</summary>
        public int BonusFuelShip;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells them as 3's UFOs' restore reads them: the items picked as its icons, their prizes as its values, in turn
        /// (with BonusAmountPerPick, the bonus's prizes as RESTORE_ICONS and IS_BONUS_GAME_RESTORED, as 30's restore reads them; a collect game's, BonusCollectItems,
        /// its items drawn as RESTORE_ICONS and the picks as RESTORE_CHOISES, as 35's; where it opened in a room, BonusRoomPicks, the room picked as userSelection,
        /// USER_CHOISE_IN_NEW_LEWEL and NUMBER_OF_ROOM, the rooms' picks as RESTORE_ICONS and FAILS, and as icons until the room's first pick, then those picks'
        /// items, their prizes as values and additionalIcons, their count as bonusRound, as 56's and 45's); with none made, no icons (23's new game), a lobby of rooms its rooms' picks.</summary>
        public bool BonusPicksRestored;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells them as 28's tower's restore reads them: a row climbed a pick, its cells
        /// the bonus's prizes (KEYPOSITION), its picks the pick's item (RESTORE_ICONS), and IS_BONUS_GAME_RESTORED.</summary>
        public bool BonusRowsRestored;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells them as 33's jewels' restore reads them: the first pick's item its hero
        /// (ITEM_COLOR), each later pick a level, its prizes (RESTORE_ICONS) and its item (RESTORE_CHOISES), and IS_BONUS_GAME_RESTORED.</summary>
        public bool BonusJewelsRestored;

        /// <summary>Whether a Play (a restore) of a bonus with picks made tells them as 107's burger's restore reads them: its picks' prizes
        /// (RESTORE_ICONS), items (USER_CHOISE_IN_NEW_LEWEL) and kinds (PRIZE_TYPES, of BonusItemKinds) in turn, the slices of a bacon pick
        /// (KEYS_COUNTER: one, as each pick pays its prize once) and the win so far (bonusWinSum).</summary>
        public bool BonusBurgerRestored;

        /// <summary>Whether a restore (Play) tells the levels played, a pick each (58's): their wins as icons, their values as savedDataByLevels, their picks as userChoices;
        /// the game's win is paid as it ends (a restore's balance without it, as the game pays it whole).</summary>
        public bool BonusLevelsRestored;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells the last one as 7's cards game's restore reads it: the picks made as its
        /// bonusLevel (the rounds played), the last pick's item as userSelection and its prize as levelAmount.</summary>
        public bool BonusLastPickRestored;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells them as 6's keys' restore reads a round played to its end, each pick a round
        /// here (its answer tells the whole board): the rounds played as its bonusLevel, the last one's pick as its values, no icons, that round's board
        /// as RESTORE_ICONS and its key, the first place (zIcons' first), as RESTORE_KEYPOSITION.</summary>
        public bool BonusRoundRestored;

        /// <summary>Whether a Start (or Play) of a bonus with picks made tells them as 31's ladder's restore reads them: the items picked as its icons,
        /// each one's prize as its additionalIcons (above 0 a step won), in turn, the bonus's prizes as its values.</summary>
        public bool BonusStepsRestored;

        /// <summary>
        /// Whether the pick among the scatters wins the machine's bonus game: the prizes its pick draws tell the picked scatter's
        /// as the bonus game (-1, as the selectable video slots read it), which pays nothing and leaves the bonus open for the
        /// mini game.
        /// </summary>
        public bool ScatterPickBonus;

        /// <summary>
        /// When not 0, the bonus game (the one the pick among the scatters wins, where it is that) opens in a lobby of rooms: the
        /// first pick chooses a room, which pays nothing, its prizes (icons) each room's picks, 1 to this many; the room's picks
        /// follow, each paying coins, then one more (a last room's) ends the game.
        /// </summary>
        public int BonusRoomPicks;

        /// <summary>Whether each room's picks are BonusRoomPicks exactly (40's restored row, which leaves a room with a pick to play).</summary>
        public bool BonusRoomPicksExact;

        /// <summary>Whether a room's picks end the game, no last room's pick after them (40's presents).</summary>
        public bool BonusRoomEndsOnItsPicks;

        /// <summary>
        /// Whether the rooms' start tells no prizes (values), its rooms' picks told as its icons alone, and the room's pick tells
        /// the room's prizes as its values (16's: its lobby opens on a start that tells none; its middle room ranks the prizes so told).
        /// </summary>
        public bool BonusRoomPrizesOnItsPick;

        /// <summary>Whether the pick that follows a restore in a room (BonusPicksRestored) asks for that room again, as 9's restore does: it is no pick,
        /// and tells the room as it stands, its picks' items as icons, their prizes as values and the room's prizes as RESTORE_ICONS; the bonus's win is paid as it ends.</summary>
        public bool BonusRoomRetold;

        /// <summary>
        /// When not 0: a room's pick of no item (-1, the room's button: 16's dice and its paytable's wheel) throws this many dice, their
        /// faces (1 to 6) told as its icons, and wins the room's prize at their sum less one a die (its rooms' prizes one a sum).
        /// </summary>
        public int BonusRoomDice;

        /// <summary>
        /// When not 0: ScattersForFreeSpins or more of this icon anywhere win the FreeSpinsWon free spins, not the scatters, told
        /// as a scatter line of their own (the selectable video slots' free spins icon, whose line their pick round leaves out
        /// and whose free spins follow it); the FreeSpin cheat shows it on the second row beside the scatters.
        /// </summary>
        public int FreeSpinsIcon;

        /// <summary>When above 1: a reel that one paying icon fills, crossed by a win line, is a super stack of this multiplier (machine 98's).</summary>
        public int SuperStackMultiplier;

        /// <summary>When above 1: a winning spin's lines pay this many times over, told as its random event's multiplier (machines 113's, 146's, 184's).</summary>
        public int RandomMultiplier;

        /// <summary>When not 0: a spin that shows LockItLinkIcons or more of this icon tells each as a locked stack of its lock-it-link feature (machine 190's); the Respin cheat shows them.</summary>
        public int LockItLinkIcon;
        public int LockItLinkIcons = 3;

        /// <summary>
        /// When not 0: the cells where this wild stands stay sticky for the free spins or re-spins that follow (they show it
        /// on each of them), told as the answer's restored icons (row by row) on the spin that wins them and on each of them.
        /// </summary>
        public int StickyWildIcon;

        /// <summary>Whether the sticky wild's cells are told after the paid spins too (machine 182's bugs, which stay on the cells of its
        /// bug on a wild until the next spin).</summary>
        public bool StickyWildsInPaidSpins;

        /// <summary>Whether the MAAS start tells the scatter's paytable as {ScatIcons: [{IconId, Value}]} (409's and 424's starts read it so, and the machines' on their modules; the others the bare list).</summary>
        public bool ScatIconsPayTable;

        /// <summary>
        /// A MAAS machine's orbs (its bowls, each a milestone by its name): each OrbIcons icon (icon id: its bowl) that a paid
        /// spin shows fills its bowl by one, up to OrbsToFill. A spin that opens the mini game tells its full bowls' kind (the
        /// index in OrbModes of their set) as its OrbMode, whose free spins the mini game gives; they empty the full bowls. Each
        /// MultiplierIcon that a free spin shows raises their multiplier (the milestone "multiplier", from 1) by one.
        /// </summary>
        public Dictionary<int, string> OrbIcons = new Dictionary<int, string>();
        public List<string[]> OrbModes = new List<string[]>();
        public int OrbsToFill = 3;
        public int MultiplierIcon;

        /// <summary>The kinds (OrbMode) whose free spins play two fields side by side: each such free spin deals ten reels.</summary>
        public List<int> TwoFieldOrbModes = new List<int>();

        /// <summary>
        /// A MAAS machine's jackpots' wheel (451's): its icons (icon id: the jackpot its sector wins, by the server's name,
        /// and the sector's multiplier), told by the start as JackpotWheel ([{Id, JackpotId, IconId, MultiplierId}]). Each of
        /// them that a free spin shows spins the wheel to its sector and wins its jackpot: JackpotPrizes' multiple (by the
        /// jackpot's name) of the spin's bet times the sector's multiplier, told as the answer's PersonalJackpot ({RewardData:
        /// [{Type, Amount, TriggerData: {IconLocation: {X: its row, Y: its reel}}}]}), and paid (in the free spins'
        /// win) times the free spins' multiplier (the milestone "multiplier", as the spin leaves it).
        /// </summary>
        public Dictionary<int, (string Jackpot, int Multiplier)> WheelIcons = new Dictionary<int, (string, int)>();
        public Dictionary<string, int> JackpotPrizes = new Dictionary<string, int>();

        /// <summary>
        /// The configuration the server holds for a machine: five reels of three rows (the MAAS machines' as their starts lay
        /// them, and the builders' machines' of other grids, below), nine icons and a scatter (10) on strips shuffled by the machine's id, 20 lines.
        /// </summary>
        public static MachineConfiguration For(int machineId)
        {
            var random = new Random(machineId);
            var configuration = new MachineConfiguration { ScatterIcon = 10 };
            // (442's six, its regular engine's; 124's six)
            var reels = machineId is 442 or 124 ? 6 : 5;
            for (var reel = 0; reel < reels; reel++)
            {
                var strip = Enumerable.Range(1, 9).SelectMany(icon => Enumerable.Repeat(icon, 11 - icon)).Append(10).ToList();
                configuration.Reels.Add(strip.OrderBy(_ => random.Next()).ToList());
            }

            for (var first = 0; first < 3; first++)
            {
                configuration.Lines.Add(Enumerable.Repeat(first, reels).ToArray());
            }

            while (configuration.Lines.Count < 20)
            {
                var line = Enumerable.Range(0, reels).Select(_ => random.Next(3)).ToArray();
                if (!configuration.Lines.Any(l => l.SequenceEqual(line)))
                {
                    configuration.Lines.Add(line);
                }
            }

            for (var icon = 1; icon <= 9; icon++)
            {
                configuration.Prizes[icon] = new[] { 0, 0, 2 * icon, 5 * icon, 20 * icon, 50 * icon }.Take(reels).ToArray();
            }

            // The older video slot 9 draws an icon by its pay table's item at the icon's id: its pay table names each, 0 to the scatter.
            if (machineId == 9)
            {
                configuration.Prizes[0] = new int[reels];
                configuration.Prizes[10] = new int[reels];
                // (and its bonus icon, 11, below)
                configuration.Prizes[11] = new int[reels];
                configuration.Prizes = configuration.Prizes.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);
            }

            configuration.Bets.AddRange(new long[] { 100, 200, 500, 1000, 2000 });
            // The offered machines whose bonus a spin opens: their bonus icon, three times on each strip (three of it anywhere, about
            // one paid spin in twenty, open the bonus), pays no line.
            configuration.BonusIcon = machineId switch
            {
                // (9's code names none: chosen, 11, its pay table's last item, which pays nothing)
                9 => 11,
                // (45's code names no bonus icon: 11, the id after its scatter, chosen)
                45 => 11,
                _ => 0
            };
            if (machineId == 405)
            {
                // 405's wheel (369's): three of its icon (11, chosen: no file names one), three on each strip as a bonus icon's (about
                // one paid spin in twenty), start it; its sectors as 369's wheel names them: its features' give free spins (their count
                // invented), its panel's jackpots pay their multiples of the bet (invented; its MEGA, the social jackpot, is not drawn).
                (configuration.WheelIcon, configuration.WheelForIcons) = (11, 3);
                configuration.WheelCoins.Clear();
                configuration.WheelFreeSpins = new Dictionary<string, int> { ["BARN_BONUS_FEATURE"] = 10, ["HEFTY_HEN_FEATURE"] = 10, ["WIND_MEAL_FEATURE"] = 10 };
                configuration.WheelJackpots = new Dictionary<int, long> { [0] = 10, [1] = 20, [2] = 50 };
                configuration.WheelSectors = configuration.WheelFreeSpins.Keys.Concat(new[] { "MINI_JACKPOT", "MINOR_JACKPOT", "MAJOR_JACKPOT" }).ToList();
            }

            // (a bonus icon, or a wheel's icon where a spin starts the wheel, three times on each strip)
            var featureIcon = configuration.BonusIcon != 0 ? configuration.BonusIcon : configuration.WheelForIcons < int.MaxValue ? configuration.WheelIcon : 0;
            foreach (var strip in featureIcon != 0 ? configuration.Reels : new List<List<int>>())
            {
                for (var copy = 0; copy < 3; copy++)
                {
                    strip.Insert(random.Next(strip.Count + 1), featureIcon);
                }
            }

            // The offered builders' machines' scatters open no scatter game: their builders add none (123's pays its own scatters,
            // 0 and 16, as a PAYING scatter; 91's pick game is its bonus), their state machines waiting in it for one (240's, 123's,
            // 4's), or their reels games taking the scatters as free spins alone while the bonus stood open, restored as a mini game
            // the machine opened again lacks (the others'); the scatters give their free spins alone. So do 9's: its older video slot
            // has no scatter game (the bonus left open, 9 opened again restored it as its bonus).
            configuration.ScatterGame = machineId is not (240 or 123 or 91 or 4 or 51 or 73 or 45 or 124 or 53 or 9);
            // (91's, 45's, 124's and 53's told as a scatter of free spins, as their reels games begin them; 9's as a plain scatter.)
            configuration.FreeSpinsScatter = machineId is 91 or 45 or 124 or 53;
            configuration.PlainFreeSpinsScatter = machineId == 9;
            if (machineId == 9)
            {
                // 9's bonus (MiniGame9): its lobby's pick opens a room (three picks each, its rabbits' three hats of a kind) and tells
                // the room's four prizes (each a different one: its thimbles' colours, its swords' boxes); each pick pays the first (three
                // of a kind), told as its amount; the room's last ends it (CLOSED, as its rooms read it), telling its 18 places' prizes (the
                // swords' and hats' end). Its restore (a start while it is open, its machine opened again) in a room tells that room as
                // MiniGame9's restore reads it (NUMBER_OF_ROOM, MULTIPLIERS, IS_BONUS_GAME_RESTORED), which then asks for the room again;
                // at its lobby, no picks made, it tells none, and the bonus starts at its intro.
                (configuration.BonusRoomPicks, configuration.BonusRoomPicksExact, configuration.BonusRoomEndsOnItsPicks, configuration.BonusRoomPrizesOnItsPick) = (3, true, true, true);
                (configuration.BonusPrizes, configuration.BonusPrizesDistinct, configuration.BonusAmountPerPick, configuration.BonusMatchThree) = (4, true, true, true);
                (configuration.BonusEndIcons, configuration.BonusFinishedState) = (18, "CLOSED");
                (configuration.BonusPicksRestored, configuration.BonusRoomRetold) = (true, true);
            }

            if (machineId == 83)
            {
                // Its cloning wild (3) on the middle reel and its magician (15), as its client reads them; three clones (invented).
                configuration.CloningIcon = 3;
                configuration.CloningReel = 2;
                configuration.CloningMagician = 15;
                configuration.Clones = 3;
            }

            // 409's and 424's starts read the scatters' paytable wrapped, as do the machines on their modules (390 and 430 on 409's; 311, 384,
            // 401 and 418 on 424's, whose start lays a field of 6 rows, its engines' tallest).
            configuration.ScatIconsPayTable = machineId is 409 or 390 or 430 or 424 or 311 or 384 or 401 or 418;
            if (machineId is 424 or 311 or 384 or 401 or 418)
                configuration.Rows = 6;
            // The regular engines' 5 rows that 414's start (and 367's and 393's, on its params), 450's and 442's lay.
            if (machineId is 414 or 367 or 393 or 450 or 442)
                configuration.Rows = 5;
            // The 4 rows of 45's, 53's and 124's grids (their builders' slot parameters).
            if (machineId is 45 or 53 or 124)
                configuration.Rows = 4;
            // 45's bonus (MiniGame45): its intro's choice of a room of one to three lives, each a step of its arena, the last one's
            // answer its win, its end told as Win (as its game reads it).
            if (machineId == 45)
                (configuration.BonusRoomPicks, configuration.BonusRoomEndsOnItsPicks, configuration.BonusFinishedState) = (3, true, "Win");
            configuration.StartProgressions = machineId == 442;
            if (machineId is 409 or 430)
            {
                // 409's re-spins, and 430's (their trigger, ReSpinsForIcons, left off): its green scatter (13, worth twice the bet, invented) gives
                // them and sticks, as its brown (18) and black (19) chests do, on strips of blanks (0) with one of each (invented).
                configuration.ReSpinsIcon = 13;
                configuration.ReSpinsStickyIcons = new Dictionary<int, int> { [13] = 2, [14] = 3, [15] = 5, [18] = 0, [19] = 0, [20] = 0 };
                configuration.ChestKinds = new Dictionary<int, string> { [18] = "BROWN", [19] = "BLACK", [20] = "WHITE" };
                // (its blue (14) and white (15) scatters, worth 3 and 5 times the bet, and white chest (20): invented ids and values)
                configuration.TwoGridReSpinsModes = new List<int> { 2, 3 };
                // Its free spins' giant icon over reels 1 to 3; a free spin gives re-spins too.
                configuration.FreeSpinsGiantReels = new List<int> { 1, 2, 3 };
                configuration.FreeSpinsReSpins = true;
                for (var reel = 0; reel < 5; reel++)
                    configuration.ReSpinsReels.Add(Enumerable.Repeat(0, 7).Concat(new[] { 13, 18, 19 }).OrderBy(_ => random.Next()).ToList());
            }

            // 421's prize belts (their length invented) and its spins' typed bet.
            configuration.BeltPrizes = machineId == 421 ? 10 : 0;
            configuration.TypedSpinBet = machineId == 421;
            // 417's award zone (its size invented).
            configuration.AwardZoneSize = machineId == 417 ? 2 : 0;
            if (machineId == 451)
            {
                // 451's bowls and its free spins' kinds by the bowls full (its free spins config's mode ids), its scatter
                // blue and with the multiplier (the icons invented, as the test's config names them).
                configuration.OrbIcons[10] = "blue";
                configuration.OrbModes.AddRange(new[] { new[] { "blue" }, new[] { "yellow" }, new[] { "red" }, new[] { "blue", "yellow" },
                    new[] { "blue", "red" }, new[] { "yellow", "red" }, new[] { "blue", "red", "yellow" } });
                configuration.MultiplierIcon = 10;
                // Its double grid's kinds (those with the yellow bowl: its condition registrar's double free spins' ids).
                configuration.TwoFieldOrbModes.AddRange(new[] { 1, 3, 5, 6 });
                // Its wheel's icons as its wheel config's sectors give them (their jackpots and multipliers); the jackpots' prizes invented.
                foreach (var (icon, jackpot, sectorMultiplier) in new[] { (56, "Grand", 1), (57, "Grand", 2), (58, "Major", 1), (59, "Major", 2),
                    (60, "Minor", 1), (61, "Minor", 2), (62, "Super", 1) })
                    configuration.WheelIcons[icon] = (jackpot, sectorMultiplier);
                configuration.JackpotPrizes = new Dictionary<string, int> { ["Minor"] = 20, ["Major"] = 50, ["Super"] = 100, ["Grand"] = 200 };
            }

            // 376 and 425 (on 424's module, as 311's and 384's): the scatters' paytable wrapped, a field of 6 rows; their wild progress by bet.
            if (machineId is 376 or 425)
                (configuration.ScatIconsPayTable, configuration.Rows, configuration.ProgressByBet) = (true, 6, true);

            return configuration;
        }
    }
}
