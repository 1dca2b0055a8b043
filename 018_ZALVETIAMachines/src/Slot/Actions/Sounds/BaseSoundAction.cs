/*
 * Turns a sound operation into an interval action that is built on first use. When it runs, it
 * first looks up the component tree, starting from the parent of the sound's root, for a state
 * machine that has a state whose id is StateName, and posts that name as an event there. Only when
 * no such ancestor exists does the subclass's ExecuteSoundAction run. A null sound makes the
 * action do nothing.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Sounds
{
    public abstract class BaseSoundAction : BaseAction
    {
        /// <summary>
        /// Passed to FuncIntervalAction as its second argument; it defaults to true.
        /// </summary>
        private readonly bool _executeOnEnd;
        protected ISoundPlayerWrapper Sound { get; private set; }

        protected BaseSoundAction(ISoundPlayerWrapper sound, bool executeOnEnd = true)
        {
            _executeOnEnd = executeOnEnd;
            Sound = sound;
        }

        protected override AbstractIntervalAction Build()
        {
            return BuildSoundAction();
        }

        protected abstract string StateName { get; }
        protected abstract void ExecuteSoundAction();

        private AbstractIntervalAction BuildSoundAction()
        {
            // The callback reads Sound when it runs, not when the action is built.
            return new FuncIntervalAction(() =>
            {
                if (Sound == null)
                    return;
                // Posting to the state machine takes priority; the direct call is only the
                // fallback.
                if (!TryPostEvent())
                    ExecuteSoundAction();
            }, _executeOnEnd);
        }

        /// <summary>
        /// Dereferences Sound.Root, so callers must make sure Sound is not null; the lambda above
        /// checks this first.
        /// </summary>
        protected bool TryPostEvent()
        {
            var parentWithRequiredState = GetParentWithRequiredState(Sound.Root, StateName);

            if (parentWithRequiredState == null)
                return false;

            // The same string is used both as the state id that was found and as the event that is
            // posted.
            parentWithRequiredState.PostStateMachineEvent(StateName);

            return true;
        }

        /// <summary>
        /// Recursive walk up the tree: the start component itself is never checked, only its
        /// ancestors, and the walk returns null once a component has no parent.
        /// </summary>
        private static GameComponent GetParentWithRequiredState(GameComponent sound, string stateName)
        {
            var parent = sound.GetParent();
            if (parent == null)
                return null;

            var stateMachine = parent.GetStateMachine();
            if (stateMachine != null)
            {
                // A state machine that lacks the state does not stop the search; the walk goes on
                // to the next parent.
                AbstractState stateById = ((AbstractState)stateMachine).FindStateById(stateName);
                if (stateById != null)
                    return parent;
            }

            return GetParentWithRequiredState(parent, stateName);
        }
    }
}
