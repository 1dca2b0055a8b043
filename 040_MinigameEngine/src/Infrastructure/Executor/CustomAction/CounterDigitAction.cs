/*
 * Animates numeric text from a start value to an end value over a duration, writing the number
 * with thousands separators into one or more text nodes on each update. The constructors either
 * take an explicit start or defer it, and in the deferred case Begin reads the current number from
 * the first text node. Update interpolates linearly; once the value passes the end, it writes the
 * exact end value, marks itself done and ends the action.
 */
namespace MinigameEngine.Infrastructure.Executor.CustomAction
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Scene.V3;

    public class CounterDigitAction : AbstractIntervalAction
    {
        private readonly List<AbstractTextRendererNode> _textSceneObjects;
        /// <summary>
        /// True for the constructors without a start value; Begin then takes the start from the
        /// text.
        /// </summary>
        private readonly bool _startFromCurrent;

        private long _delta;
        private bool _isDone;

        private long _textValue;

        /// <summary>
        /// +1 when counting up or staying level and -1 when counting down, so a single comparison
        /// detects overshoot in either direction.
        /// </summary>
        private int _signCorrection;

        private CounterDigitAction(long start, long end, float duration)
        {
            UpdateStartValue(start, end);
            DurationInMilliseconds = (int)Math.Round(duration);
            _textSceneObjects = new List<AbstractTextRendererNode>();
            _startFromCurrent = false;
        }

        private CounterDigitAction(long end, float duration)
        {
            EndValue = end;
            DurationInMilliseconds = (int)Math.Round(duration);
            _textSceneObjects = new List<AbstractTextRendererNode>();
            _startFromCurrent = true;
        }

        public CounterDigitAction(IEnumerable<AbstractNode> texts, long start, long end, float duration) : this(start, end, duration)
        {
            InitializeTexts(texts);
        }

        public CounterDigitAction(IEnumerable<AbstractNode> texts, long end, float duration) : this(end, duration)
        {
            InitializeTexts(texts);
        }

        public CounterDigitAction(AbstractTextRendererNode text, long start, long end, float duration) :
            this(start, end, duration)
        {
            _textSceneObjects.Add(text);
        }

        public CounterDigitAction(AbstractTextRendererNode text, long end, float duration) :
            this(end, duration)
        {
            _textSceneObjects.Add(text);
        }

        public long StartValue { get; private set; }
        public long EndValue { get; private set; }

        private void InitializeTexts(IEnumerable<AbstractNode> texts) 
        {
            // Nodes that are not text renderers are dropped.
            _textSceneObjects.AddRange(texts.Where(text => text is AbstractTextRendererNode).Cast<AbstractTextRendererNode>());
        }

        public override void Begin()
        {
            if(_startFromCurrent)
            {
                // Parsing uses AllowThousands and the invariant culture, so text written by
                // Update, such as "12,345", reads back as 12345. Unparsable text leaves
                // currentValue at 0, and the count then starts from zero.
                long.TryParse(
                    _textSceneObjects.First().TextRenderer.Text,
                    NumberStyles.Integer | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out var currentValue);
                UpdateStartValue(currentValue, EndValue);
            }
            
            base.Begin();
        }

        private void UpdateStartValue(long start, long end)
        {
            _textValue = StartValue = start;
            EndValue = end;
            // _delta may be negative: start 1000 and end 0 give -1000 and a sign of -1.
            _delta = EndValue - StartValue;
            _signCorrection = _delta < 0 ? -1 : 1;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            // Linear interpolation: start 0, end 1000, duration 2000 and elapsedtime 500 give 250.
            _textValue = (long) (StartValue + (_delta * (double) elapsedtime / DurationInMilliseconds));

            // Still within range: counting up at 250 gives 1*(250-1000) < 0, and counting down
            // from 1000 to 0 at 750 gives -1*(750-0) < 0. A positive result means the value has
            // passed the end.
            if (_signCorrection * (_textValue - EndValue) <= 0)
            {
                foreach (AbstractTextRendererNode textSceneObject in _textSceneObjects)
                {
                    textSceneObject.TextRenderer.Text = _textValue.ToString("#,0", CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // Past the end, the exact end value is shown, so an overshoot such as 1250 never
                // reaches the screen.
                foreach (AbstractTextRendererNode textSceneObject in _textSceneObjects)
                {
                    textSceneObject.TextRenderer.Text = EndValue.ToString("#,0", CultureInfo.InvariantCulture);
                }
                _isDone = true;
                this.End();
            }

            // Reports completion when either the base interval logic or the overshoot check has
            // finished.
            return base.Update(elapsedtime, lastupdatetime) || _isDone;
        }
    }
}
