/*
 * Runs animations on one fly_NN scene item, one at a time. It loads its named states through
 * SelectedItem and plays them through a single activator driven by the game's frame pulse.
 * PlayAnimation replaces whatever is running, StopAnimation halts it, and Dispose stops and
 * releases it.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame10.MiniGame
{
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Scene.V2;
    using System;

    internal sealed class Fly : SelectedItem, IDisposable
    {
        private const string SELECTION_PATTERN = "fly_{0:d2}";
        private ActionActivator m_animationActivator;

        public Fly(ref SceneObject scene, string[] states, int id) : base(ref scene, states, id)
        {
        }

        public void Dispose()
        {
            if (this.m_animationActivator != null)
            {
                this.m_animationActivator.Stop();
                this.m_animationActivator = null;
            }
        }

        public void PlayAnimation(ref SceneObject scene, string animation, bool looped = false, bool random = false)
        {
            if (this.m_animationActivator != null)
            {
                this.m_animationActivator.Stop();
            }
            // This is a zero-length lead-in. With random set it becomes a delay drawn from
            // Next(100, 1000), so flies started together do not move in step.
            AbstractIntervalAction intervalAction = new EmptyIntervalAction(0);
            if (random)
            {
                intervalAction.DurationInMilliseconds = StaticRandom.Instance.Next(100, 1000);
            }
            // A looped play wraps the animation in RepeatInterval with count 0. In both forms the
            // lead-in runs only once, before the animation.
            AbstractIntervalAction item = looped ? new SequenceInterval(new AbstractIntervalAction[] { intervalAction, new RepeatInterval(this.GetAnimation(animation), 0) }) : new SequenceInterval(new AbstractIntervalAction[] { intervalAction, this.GetAnimation(animation) });
            this.m_animationActivator = new ActionActivator(scene.Game.FramePulse, item);
            this.m_animationActivator.Start();
        }

        public void StopAnimation()
        {
            // This stops the activator but keeps the reference. A later PlayAnimation stops it
            // again before replacing it.
            this.m_animationActivator.Stop();
        }

        /// <summary>
        /// The base constructor calls this before any pattern field is set, so fly ids come from
        /// this constant. For example, id 3 gives fly_03.
        /// </summary>
        protected override string GetItem(int index) => 
            string.Format(SELECTION_PATTERN, index);
    }
}
