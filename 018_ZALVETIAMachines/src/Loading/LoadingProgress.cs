using System;

namespace ZALVETIA.Machines.Loading
{
    /// <summary>
    /// A loading bar's progress: the loader advances it in its own units (up to the maximum), and the shown progress, from
    /// 0 to 1, follows it by the frame's time, the whole bar in a second at most.
    /// </summary>
    public class LoadingProgress
    {
        private readonly float _maximum;
        private float _target;

        public LoadingProgress(float maximum)
        {
            _maximum = maximum;
        }

        /// <summary>The shown part of the bar, from 0 to 1.</summary>
        public float Progress { get; private set; }

        public void Advance(float current)
        {
            _target = Math.Max(_target, Math.Min(1f, current / _maximum));
        }

        public void Done()
        {
            _target = 1f;
        }

        /// <summary>Moves the shown progress toward the loader's by the frame's time (in seconds).</summary>
        public void Update(float seconds)
        {
            Progress = Math.Min(_target, Progress + seconds);
        }
    }
}
