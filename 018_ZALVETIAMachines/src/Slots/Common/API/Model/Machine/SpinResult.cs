using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's result of one spin: the icons shown, row by row (viewReels[row][reel]), the winning lines, the bet,
    /// and the free spins, respins, scatter, bonus and progressives it brings.
    /// </summary>
    public class SpinResult
    {
        public List<List<int>> viewReels;
        public List<WinLineResult> winLines;
        public long winAmount;
        public int linesCount;
        public GameFeature bet;
        public GameFeature betMultiplier;
        public List<FeatureMessage> features;

        public int freeSpins;
        public int totalFreeSpins;
        public long freeSpinsAmount;
        public int freeSpinsMultiplier;
        public int freeSpinModeId;
        public bool randomFreeSpins;
        /// <summary>The spin brings random wilds (the reels stop on them without a stop button).</summary>
        public bool randomWilds;

        public int reSpinCount;
        public int totalReSpins;
        public int reSpinModeId;

        public bool scatter;
        public string scatterType;
        public int lastScatterChoose;

        public bool bonus;
        public int bonusChoosenRoom;
        public int minigameId;
        public double minigamePoolSize;
        public BonusLobbyInfo bonusLobbyInfo;

        public int gameStage;
        /// <summary>The game zones in play (the first the one played: 153's, 164's free spins' slots).</summary>
        public List<int> activeGameZones;
        public long randomEventMultiplier;
        /// <summary>The kind of the spin's random event (machine 111 shows no win of kind 6 that multiplies one).</summary>
        public int surpriseType;
        public List<ProgressiveState> progressiveStates;
        public WildIconInfo wildIconInfo;
        /// <summary>Flat cell indexes (row by row) of the icons a restored game keeps.</summary>
        public List<int> restoredIconsIndexes;
        public List<List<int>> extraIconsStatus;
        /// <summary>Flat cell indexes (row by row) of the wilds the machine turns after its stop.</summary>
        public List<int> wildPositions;
        public List<SuperStack> superStacks;
        /// <summary>The round's evaluation goes on: the machine asks its next spin itself.</summary>
        public bool proceedEvaluation;

        /// <summary>The cells showing one of the icons.</summary>
        public List<IconIndex> FindIcons(List<int> iconIds)
        {
            return FindIcons(iconIds.Contains);
        }

        public List<IconIndex> FindIcons(int iconId)
        {
            return FindIcons(id => id == iconId);
        }

        /// <summary>The cells whose icon matches.</summary>
        public List<IconIndex> FindIcons(Func<int, bool> match)
        {
            var result = new List<IconIndex>();
            if (viewReels == null)
            {
                return result;
            }
            for (var line = 0; line < viewReels.Count; line++)
            {
                var row = viewReels[line];
                for (var reel = 0; reel < row.Count; reel++)
                {
                    if (match(row[reel]))
                    {
                        result.Add(new IconIndex(reel, line, row[reel]));
                    }
                }
            }
            return result;
        }

        /// <summary>The cells of the restored icons (all, or those showing one of the icons); null when nothing is restored.</summary>
        public List<IconIndex> FindRestoredIcons(List<int> iconIds = null)
        {
            if (restoredIconsIndexes == null || viewReels == null || viewReels.Count == 0)
            {
                return null;
            }
            var columns = viewReels[0].Count;
            var result = new List<IconIndex>();
            foreach (var index in restoredIconsIndexes)
            {
                var reel = index % columns;
                var line = index / columns;
                var icon = viewReels[line][reel];
                if (iconIds == null || iconIds.Contains(icon))
                {
                    result.Add(new IconIndex(reel, line, icon));
                }
            }
            return result;
        }

        /// <summary>The result as the reels engine reads it (the machines' core response, which the generic game state
        /// machines take too).</summary>
        public SpinResponse ToSpinResponse()
        {
            return new ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse
            {
                Features = features,
                // The reels engine reads the icons reel by reel.
                ViewReels = viewReels == null || viewReels.Count == 0 ? viewReels : ProviderHelper.FlipReels(viewReels),
                WinLines = winLines?.Select(l => new Line { LineIndex = l.lineId, IconsIndexes = l.icons, WinAmount = l.winAmount }).ToList(),
                WinAmount = winAmount,
                LinesCount = linesCount,
                Bet = bet == null ? default(Bet) : new Bet { Id = bet.id, Value = (int)bet.value },
                BetMultiplier = betMultiplier == null ? null : new GameFeatureModel { Id = betMultiplier.id, LevelId = betMultiplier.levelId, Value = betMultiplier.value },
                CurrentFreeSpins = freeSpins,
                TotalFreeSpins = totalFreeSpins,
                // Free spins begin while none of them is played yet (left as many as won).
                FreeSpins = new FreeSpin { Count = freeSpins, IsBegin = freeSpins > 0 && freeSpins == totalFreeSpins },
                FreeSpinsAmount = freeSpinsAmount,
                FreeSpinsMultiplier = freeSpinsMultiplier,
                freeSpinModeId = freeSpinModeId,
                ReSpinCount = reSpinCount,
                IsScatter = scatter,
                ScatterType = scatterType,
                lastScatterChoose = lastScatterChoose,
                IsBonus = bonus,
                BonusRoom = bonusChoosenRoom,
                miniGameId = minigameId,
                MiniGamePoolSize = minigamePoolSize,
                BonusLobbyInfo = bonusLobbyInfo,
                GameStage = gameStage,
                ActiveGameZones = activeGameZones,
                RandomEventMultiplier = randomEventMultiplier,
                ProgressiveStates = progressiveStates,
                StickyIndexes = restoredIconsIndexes,
                WildPositions = wildPositions,
                SuperStacks = superStacks,
                ProceedEvaluation = proceedEvaluation
            };
        }
    }
}
