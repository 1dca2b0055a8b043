/*
 * Animates a number shown in one or more text components from a start value to an end value over a
 * set time, and holds two small helpers: event data for replaying a paid bonus game and a
 * per-thread random source. The counter either takes a fixed start value at construction or reads
 * it at Begin from the first text's current contents. On each Update it computes a linear value
 * and writes it, formatted by StringFormater, to every target text. Once the value passes EndValue
 * it writes EndValue and ends the action. StaticRandom gives each thread its own Random, seeded
 * from a shared counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// Each public constructor chains to a private one that sets the values and creates the target
    /// list, then adds the given texts to that list.
    /// </summary>
    public class IncrementingDigitAction : AbstractIntervalAction
    {
        private readonly List<GameComponent> _textSceneObjects = null;
        /// <summary>
        /// When true, the start value is unknown until Begin and is read from the first text.
        /// </summary>
        private readonly bool _startFromCurrent;
        private long _delta;
        private bool _isDone;
        private long _textValue;

        private IncrementingDigitAction(long start, long end, float duration)
        {
            UpdateStartValue(start, end);

            // The duration is rounded to whole milliseconds, so 1499.6 becomes 1500.
            DurationInMilliseconds = (int)Math.Round(duration);

            _textSceneObjects = new List<GameComponent>();
            _startFromCurrent = false;
        }

        private IncrementingDigitAction(long end, float duration)
        {
            // Only EndValue is known here; StartValue and _delta are filled in by Begin through
            // UpdateStartValue.
            EndValue = end;

            DurationInMilliseconds = (int)Math.Round(duration);

            _textSceneObjects = new List<GameComponent>();
            _startFromCurrent = true;
        }


        public IncrementingDigitAction(IEnumerable<GameComponent> texts, long start, long end, float duration)
            : this(start, end, duration)
        {
            _textSceneObjects.AddRange(texts);
        }

        public IncrementingDigitAction(IEnumerable<GameComponent> texts, long end, float duration)
            : this(end, duration)
        {
            _textSceneObjects.AddRange(texts);
        }

        public IncrementingDigitAction(GameComponent text, long start, long end, float duration)
            : this(start, end, duration)
        {
            _textSceneObjects.Add(text);
        }

        public IncrementingDigitAction(GameComponent text, long end, float duration)
            : this(end, duration)
        {
            _textSceneObjects.Add(text);
        }

        public long StartValue { get; private set; }
        public long EndValue { get; private set; }

        public override void Begin()
        {
            if (_startFromCurrent)
            {
                long startValue = 0;
                // If parsing fails, TryParse leaves startValue at 0, so an unreadable text counts
                // from zero. Because the invariant culture allows thousands separators, "1,250"
                // parses as 1250. First() throws if no text was given.
                long.TryParse(_textSceneObjects.First().GetFormattedTextLine().Text, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out startValue);
                UpdateStartValue(startValue, EndValue);
            }

            base.Begin();
        }

        private void UpdateStartValue(long start, long end)
        {
            StartValue = _textValue = start;
            EndValue = end;

            // The sign of _delta sets the direction in Update. For example, start 500 and end 200
            // give -300, so the counter counts down.
            _delta = EndValue - StartValue;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // Linear step: start 0, delta 1000, duration 2000 and elapsed 500 give 250. The
            // product is computed in double, then truncated by the cast.
            _textValue = (long)(StartValue + (_delta * (double)elapsedtime) / DurationInMilliseconds);

            // The test follows the direction of _delta. A count-up keeps showing values while they
            // stay at or below EndValue, and a count-down while they stay at or above it. The
            // first value past EndValue takes the else branch, which shows exactly EndValue and
            // ends the action.
            if (_delta >= 0 ? _textValue <= EndValue : _textValue >= EndValue)
            {
                foreach (var textSceneObject in _textSceneObjects)
                {
                    textSceneObject.GetFormattedTextLine().Text = StringFormater.StringSeparatedByCommaFromNumber(_textValue);
                }
            }
            else
            {
                foreach (var textSceneObject in _textSceneObjects)
                {
                    textSceneObject.GetFormattedTextLine().Text = StringFormater.StringSeparatedByCommaFromNumber(EndValue);
                }

                _isDone = true;
                End();
            }

            return base.IsDone;
        }
    }

    /// <summary>
    /// When constructed, it overwrites three flags on the given start parameters, so the minigame
    /// runs as a replay that is not restored and starts at round 0.
    /// </summary>
    public class PayToPlayBonusGameEventArgs : EventArgs
    {
        public PayToPlayBonusGameEventArgs(int subGameId, double initialBet, double winAmount, MinigameStartParams startParams, Action showFinishPopup)
        {
            WinAmount = winAmount;
            SubGameId = subGameId;
            InitialBet = initialBet;
            StartParams = startParams;
            StartParams.IsRestored = false;
            StartParams.StartRound = 0;
            StartParams.IsReplayBonusGame = true;

            ShowFinishPopup = showFinishPopup;
        }

        public double WinAmount { get; private set; }
        public int SubGameId { get; private set; }
        public double InitialBet { get; private set; }

        public MinigameStartParams StartParams { get; private set; }
        public Action ShowFinishPopup { get; private set; }
    }

    /// <summary>
    /// Random is not thread-safe, so each thread lazily gets its own instance.
    /// Interlocked.Increment gives each new instance a different seed: the first gets TickCount+1,
    /// the next TickCount+2.
    /// </summary>
    public static class StaticRandom
    {
        static int seed;

        static ThreadLocal<Random> threadLocal = new ThreadLocal<Random>
            (() => new Random(Interlocked.Increment(ref seed)));

        static StaticRandom()
        {
            // The lambda runs only on the first access to Value, after type initialization has
            // finished, so seed already holds the tick count when it is first incremented.
            seed = Environment.TickCount;
        }

        public static Random Instance { get { return threadLocal.Value; } }
    }
}
