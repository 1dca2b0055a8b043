namespace Evtero.Components.Fade
{
    /// <summary>
    /// Drives a fade: FadeIn and FadeOut, animated or at once, move State through its statuses;
    /// Update advances an animated fade by the frame and reports Progress (0 out, 1 in) for the
    /// fade renderer.
    /// </summary>
    public abstract class AbstractFadeBehaviour
    {
        public readonly FadeState State = new FadeState();
        public readonly FadeProgress Progress = new FadeProgress();

        public void FadeIn(bool animate = true)
        {
            if (animate)
            {
                State.Status = FadeStatus.FadingIn;
                OnAnimateFadeIn();
            }
            else
            {
                OnFadeIn();
                State.Status = FadeStatus.FadedIn;
            }
        }

        public void FadeOut(bool animate = true)
        {
            if (animate)
            {
                State.Status = FadeStatus.FadingOut;
                OnAnimateFadeOut();
            }
            else
            {
                OnFadeOut();
                State.Status = FadeStatus.FadedOut;
            }
        }

        /// <summary>
        /// Moves an animated fade on by the frame's step; a fade that has arrived takes its final
        /// status.
        /// </summary>
        public void Update(GameTime time)
        {
            if (State.Status == FadeStatus.FadingIn || State.Status == FadeStatus.FadingOut)
            {
                if (Animate(time.ElapsedMilliseconds))
                    State.Status = State.Status == FadeStatus.FadingIn ? FadeStatus.FadedIn : FadeStatus.FadedOut;
            }
        }

        protected abstract void OnAnimateFadeIn();

        protected abstract void OnFadeIn();

        protected abstract void OnAnimateFadeOut();

        protected abstract void OnFadeOut();

        /// <summary>
        /// Advances the animation by the given milliseconds and updates Progress; true when it is
        /// done.
        /// </summary>
        protected abstract bool Animate(float milliseconds);
    }
}
