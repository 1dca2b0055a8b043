/*
 * Plays one named animation on reel icons of a single icon index and keeps at most one such
 * animation running at a time. Start and Stop ignore every other icon index. Before lighting a new
 * icon, Start stops the one it lit last, which it finds through _previousParameters; it then
 * starts the animation on the entity the reel engine caches for that reel and position. Stop
 * clears that memory, and AnimationDuration reports how long the icon's action under the animation
 * name lasts.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.SlotCommon.Slot94;
using Evtero.Entities;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class AnticipateIconActivator : IReelAnimationActivator
    {
        private readonly int _currentIconIndex;
        private readonly GameEnvironment _gameEnvironment;
        private readonly string _animationName;
        private readonly int _countRows;
        /// <summary>
        /// Set by Start and cleared by Stop. Its IconIndex always equals _currentIconIndex, so the
        /// Stop that Start triggers with it passes the index check.
        /// </summary>
        private IReelActivatorParameters _previousParameters;

        public AnticipateIconActivator(int currentIconIndex, GameEnvironment gameEnvironment, string animationName)
        {
            _currentIconIndex = currentIconIndex;
            _gameEnvironment = gameEnvironment;
            _animationName = animationName;

            _countRows = _gameEnvironment.ReelConfig.LineCount;
        }

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        { }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != _currentIconIndex)
            {
                return;
            }

            var activatorParameters = new ReelActivatorParameters(reelNumber, iconPosition, iconIndex, animationNumber);
            // For example, calling Start for reel 1 and then for reel 3 first stops the animation
            // on reel 1, so only the newer icon plays.
            if (_previousParameters != null)
            {
                Stop(_previousParameters.ReelNumber, _previousParameters.IconPosition, _previousParameters.IconIndex, _previousParameters.AnimationNumber);
            }

            var entity = _gameEnvironment.ReelEngine.EntityCache[activatorParameters.ReelNumber, activatorParameters.IconPosition];
            // The cache slot can be empty; then nothing plays, but the position is still
            // remembered as the last one lit.
            if (entity != null)
            {
                _gameEnvironment.ReelEngine.StartAnimation(entity, _animationName, null);
            }

            _previousParameters = activatorParameters;
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != _currentIconIndex)
            {
                return;
            }

            for (int i = 0; i < _countRows; i++)
            {
                var entity = _gameEnvironment.ReelEngine.EntityCache[reelNumber, iconPosition];
                if (entity != null)
                {
                    _gameEnvironment.ReelEngine.StopAnimation(entity, _animationName);
                }
            }

            _previousParameters = null;
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var icon = _gameEnvironment.IconModel.Icon(iconIndex, true, reelNumber);
            AbstractIntervalAction action;

            // Returns 0 when the icon model gives no icon or the icon has no action under the
            // animation name; otherwise the duration is in milliseconds.
            if (icon != null && icon.GetActions().TryGetValue(_animationName, out action) == true)
            {
                return action.DurationInMilliseconds;
            }

            return 0;
        }
    }
}
