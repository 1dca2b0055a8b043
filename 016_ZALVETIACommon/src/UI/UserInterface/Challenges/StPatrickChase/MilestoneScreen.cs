using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// One stage of the St Patrick chase popup's screenplay: the progress range
    /// [ProgressFrom, ProgressTo) it stands for and the popup's state changes that show it (its
    /// background, the clover part reached so far), hide it (the transition to the next stage),
    /// play its bubble speech and animate its clover part. A missing change is skipped.
    /// </summary>
    public class MilestoneScreen
    {
        private readonly Action _show;
        private readonly Action _hide;
        private readonly Action _bubbleSpeech;
        private readonly Action _cloverLevelAnim;
        private readonly Action _cloverLevelStatic;

        public double ProgressFrom { get; }

        public double ProgressTo { get; }

        public MilestoneScreen(double progressFrom, double progressTo, Action show, Action hide,
            Action bubbleSpeech = null, Action cloverLevelAnim = null, Action cloverLevelStatic = null)
        {
            ProgressFrom = progressFrom;
            ProgressTo = progressTo;
            _show = show;
            _hide = hide;
            _bubbleSpeech = bubbleSpeech;
            _cloverLevelAnim = cloverLevelAnim;
            _cloverLevelStatic = cloverLevelStatic;
        }

        /// <summary>
        /// Puts the popup in the stage's background with its clover part at rest, and ends on the
        /// next frame, once the scene has taken the states.
        /// </summary>
        public Task Show(IFramePulse framePulse, CancellationToken token)
        {
            _show?.Invoke();
            _cloverLevelStatic?.Invoke();
            return GameTimer.Wait(1, framePulse, token);
        }

        public void Hide() => _hide?.Invoke();

        public void ShowBubbleSpeechAnimation() => _bubbleSpeech?.Invoke();

        public void ShowCloverLevelAnim() => _cloverLevelAnim?.Invoke();
    }
}
