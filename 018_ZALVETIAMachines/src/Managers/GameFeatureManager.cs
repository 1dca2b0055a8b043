using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.Factory;

namespace ZALVETIA.Machines.Managers
{
    /// <summary>
    /// The slot's bet: the bet values and line counts the start response offers, those the player's level
    /// unlocks, the chosen bet and lines, and the total bet they make.
    /// </summary>
    public class GameFeatureManager : IPostConstructable<StartGameResponse>
    {
        protected readonly int _gameSubTypeId;
        protected readonly GameSession _gameSession;
        protected readonly IEventAggregator _eventAggregator;

        private List<GameFeatureModel> _bets = new List<GameFeatureModel>();
        private List<GameFeatureModel> _lines = new List<GameFeatureModel>();
        private GameFeatureModel _multiplier;

        public GameFeatureManager(int gameSubTypeId, GameSession gameSession, IEventAggregator eventAggregator)
        {
            _gameSubTypeId = gameSubTypeId;
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;
        }

        /// <summary>The chosen bet.</summary>
        public GameFeatureModel Feature { get; private set; }

        public int BetId => Feature?.Id ?? 0;

        /// <summary>The bet per line.</summary>
        public int FeatureValue => (int)(Feature?.Value ?? 0);

        public int LinesCount { get; private set; }

        public int PrevLinesCount { get; private set; }

        public long TotalFeatureValue => (long)FeatureValue * LinesCount;

        public int BetMultiplierId => _multiplier?.Id ?? 0;

        public double MinFeature => AvailableBets.Select(b => b.Value).DefaultIfEmpty(0).Min();

        public long MinFeatureValue => (long)MinFeature * LinesCount;

        public long MaxFeatureValue => (long)AvailableBets.Select(b => b.Value).DefaultIfEmpty(0).Max() * LinesCount;

        public int MinLinesCount => AvailableLines.Select(l => (int)l.Value).DefaultIfEmpty(LinesCount).Min();

        public int MaxLinesCount => AvailableLines.Select(l => (int)l.Value).DefaultIfEmpty(LinesCount).Max();

        /// <summary>Bets unlocked at the player's level, lowest first.</summary>
        protected IEnumerable<GameFeatureModel> AvailableBets => _bets.Where(IsUnlocked);

        protected IEnumerable<GameFeatureModel> AvailableLines => _lines.Where(IsUnlocked);

        /// <summary>Takes the offered features from the start response: bets, line counts and the bet multiplier.</summary>
        public virtual void PostConstruction(StartGameResponse startGame)
        {
            var features = startGame.GameFeatures ?? new List<GameFeatureModel>();
            _bets = features.Where(f => f.Type == GameFeatureType.Bet).OrderBy(f => f.Value).ToList();
            _lines = features.Where(f => f.Type == GameFeatureType.Line).OrderBy(f => f.Value).ToList();
            _multiplier = features.FirstOrDefault(f => f.Type == GameFeatureType.Multiplier);
            LinesCount = PrevLinesCount = startGame.LinesCount > 0 ? startGame.LinesCount : MaxLinesCount;
            Feature = AvailableBets.FirstOrDefault();
        }

        public long GetBetValue(int betId)
        {
            return (long)(_bets.FirstOrDefault(b => b.Id == betId)?.Value ?? 0);
        }

        public void SetFeatureId(int betId)
        {
            Feature = _bets.FirstOrDefault(b => b.Id == betId) ?? Feature;
        }

        public void SetFeatureValue(int value)
        {
            Feature = _bets.FirstOrDefault(b => (int)b.Value == value) ?? Feature;
        }

        public void SetMaxFeature()
        {
            Feature = AvailableBets.LastOrDefault() ?? Feature;
        }

        public void IncreaseFeature()
        {
            Feature = AvailableBets.FirstOrDefault(b => b.Value > FeatureValue) ?? Feature;
        }

        public void DecreaseFeature()
        {
            Feature = AvailableBets.LastOrDefault(b => b.Value < FeatureValue) ?? Feature;
        }

        /// <summary>Keeps the bet unlocked: a bet above the player's level falls to the highest unlocked one.</summary>
        public void FixFeature()
        {
            if (Feature == null || !IsUnlocked(Feature))
            {
                Feature = AvailableBets.LastOrDefault() ?? Feature;
            }
        }

        /// <summary>After the level changed: the bet and lines stay, within what is unlocked.</summary>
        public void UpdateFeature()
        {
            FixFeature();
            if (LinesCount > MaxLinesCount)
            {
                SetLinesCount(MaxLinesCount);
            }
        }

        /// <summary>Whether the player can pay the total bet.</summary>
        public bool ValidateBet()
        {
            return TotalFeatureValue <= _gameSession.CurrentCoins;
        }

        public void SetLinesCount(int linesCount)
        {
            PrevLinesCount = LinesCount;
            LinesCount = linesCount;
        }

        public void SetMaxLines()
        {
            SetLinesCount(MaxLinesCount);
        }

        public virtual void IncreaseLines()
        {
            var next = AvailableLines.FirstOrDefault(l => l.Value > LinesCount);
            if (next != null)
            {
                SetLinesCount((int)next.Value);
            }
        }

        public virtual void DecreaseLines()
        {
            var previous = AvailableLines.LastOrDefault(l => l.Value < LinesCount);
            if (previous != null)
            {
                SetLinesCount((int)previous.Value);
            }
        }

        /// <summary>The level that unlocks the line count; 0 when it is not locked.</summary>
        public int GetLevelNeededToUnlock(int linesCount)
        {
            return _lines.FirstOrDefault(l => (int)l.Value == linesCount)?.LevelId ?? 0;
        }

        protected virtual bool IsUnlocked(GameFeatureModel feature)
        {
            return feature.LevelId <= _gameSession.CurrentLevel;
        }
    }
}
