/*
 * Plain data describing one spin's outcome and the game mode around it: visible icons, winning
 * lines, free-spin, re-spin, bonus and scatter counters, and assorted feature payloads.
 * Reference-typed members stay null unless filled, so readers must check them before use. Several
 * payloads are typed object or non-generic IList and can carry items of any type.
 */
using System.Collections;
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class SpinResponse
    {
        public List<FeatureMessage> Features { get; set; }

        /// <summary>
        /// Same List&lt;List&lt;int&gt;&gt; shape that SlotBehavior.StopSpin and AfterSpin take as
        /// viewReels.
        /// </summary>
        public List<List<int>> ViewReels;

        /// <summary>
        /// Same List&lt;Line&gt; type that SlotBehavior.AfterSpin takes as winLines. Each Line
        /// carries its own WinAmount and scatter flags.
        /// </summary>
        public List<Line> WinLines;

        public int CurrentFreeSpins;

        public int TotalFreeSpins;

        public bool IsBonus;

        public int BonusNumber;

        public bool IsScatter;

        public string ScatterType;

        public Bet Bet;

        public double AverageBet;

        public List<int> StickyIndexes { get; set; }

        public GameFeatureModel BetMultiplier;

        public int LinesCount;

        public long WinAmount;

        public long InitialFsWinAmount;

        public int NewFreeSpinsCount;

        public List<int> BrokenTilesPosition { get; set; }

        public long CollapsingWinAmount;

        public double FreeSpinsAmount;

        public bool FiveInRow;

        public int BonusRoom { get; set; }

        public bool LevelUp { get; set; }

        public object lastScatterChoose;

        public int freeSpinModeId;

        public int miniGameId;

        public bool IsTutorialActive { get; set; }

        public object BonusLobbyInfo { get; set; }

        public int regularSpinsMultiplier;

        public IList ProgressiveStates;

        public IList PreviousCollapsedIcons;

        public string WinType;

        public double MiniGamePoolSize { get; set; }

        public object RateStatusEnum;

        public object LevelRewards;

        public List<SuperStack> SuperStacks;

        public double ExperienceMultiplier;

        public int IncreasingFreeSpinMultiplier;

        public List<int> WildPositions;

        public long FreeSpinsMinimalWin;

        public bool IsCollapsing;

        /// <summary>
        /// Separate from the CurrentFreeSpins and TotalFreeSpins integers above, and null unless
        /// filled.
        /// </summary>
        public FreeSpin FreeSpins;

        public int ReSpinCount;

        public int TotalReSpins;

        public int ReSpinModeId;

        public double FreeSpinsMultiplier;

        public long RandomEventMultiplier;

        public bool ProceedEvaluation;

        public List<int> ActiveGameZones;

        public int GameStage;
    }
}
