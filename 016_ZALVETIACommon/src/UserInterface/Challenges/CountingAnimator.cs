using System;
using System.Globalization;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Utils;
using Animator = Evtero.Ext.Utils.Animator;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// Counts a text's amount up from one value to another on the text's frame pulse: each frame
    /// shows the whole amount reached, comma separated, in the format ("*{0}" gives "*1,500").
    /// </summary>
    public class CountingAnimator
    {
        private readonly double _from;
        private readonly double _to;
        private readonly AbstractTextRendererNode _text;
        private readonly string _format;
        private Animator _animator;
        private TaskCompletionSource<bool> _counted;

        public CountingAnimator(double from, double to, AbstractTextRendererNode text, string format)
        {
            _from = from;
            _to = to;
            _text = text;
            _format = format;
        }

        /// <summary>
        /// How long the count runs, in milliseconds.
        /// </summary>
        public float CountingDuration { get; set; } = 1000f;

        public void Start()
        {
            StartAsync();
        }

        /// <summary>
        /// True once the last amount is shown; false when the count is stopped first.
        /// </summary>
        public Task<bool> StartAsync()
        {
            Stop();
            var counted = _counted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _animator = new Animator(_text.Game.FramePulse);
            _animator.LinearInterpolationWithDone(CountingDuration, 0f, 1f, amount => Show(_from + (_to - _from) * amount), null,
                () =>
                {
                    Show(_to);
                    counted.TrySetResult(true);
                });
            return counted.Task;
        }

        public void Stop()
        {
            _animator?.Dispose();
            _animator = null;
            _counted?.TrySetResult(false);
        }

        private void Show(double amount)
        {
            _text.TextRenderer.Text = string.Format(CultureInfo.InvariantCulture, _format, ((long)Math.Round(amount)).ToCommaSeparatedString());
        }
    }
}
