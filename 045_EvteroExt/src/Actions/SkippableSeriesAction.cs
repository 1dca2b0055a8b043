/*
 * Runs a list of interval actions one after another, stepping only the current one and starting
 * the next in the same frame that the current one reports done. Ending the series early ends the
 * current action. Each later action is then skipped if it implements ISkippableAction, and
 * otherwise begun and ended at once, so every action still reaches its end state, in order. _index
 * is the cursor they share: Begin resets it, Update advances it and End moves it to the last
 * action.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ActionHelpers = Evtero.Ext.ActionHelpers;
using Evtero.Actions.Interval;

namespace Evtero.Ext.Actions
{
    /// <summary>
    /// Действие, выполняющее набор действий поочередно, способные пропускаться 
    /// </summary>
    public class SkippableSeriesAction : AbstractIntervalAction
    {
        private readonly IList<AbstractIntervalAction> _actions;
        private int _index = 0;

        public SkippableSeriesAction(IList<AbstractIntervalAction> actions)
        {
            _actions = actions;
        }

        /// <summary>
        /// Не используйте этот метод
        /// </summary>
        public override void Begin()
        {
            base.Begin();

            _index = 0;
            // The list must not be empty, because index 0 is read without a check.
            _actions[_index].Begin();
        }

        /// <summary>
        /// Не используйте этот метод
        /// </summary>
        public override void End()
        {
            // The guard keeps a second End call from running the remaining actions again.
            if (!IsDone)
            {
                _actions[_index].End();
                for (int i = _index + 1; i < _actions.Count; i++)
                {
                    var action = _actions[i];
                    var skippableAction = action as ISkippableAction;

                    if (skippableAction != null)
                    {
                        skippableAction.Skip();
                    }
                    else
                    {
                        action.Begin();
                        action.End();
                    }
                }
                _index = _actions.Count - 1;
            }
            base.End();
        }

        /// <summary>
        /// Не используйте этот метод
        /// </summary>
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            var current = _actions[_index];
            current.Step(lastupdatetime);
            // An action that is already done right after Begin is passed over at once. A newly
            // begun action is not stepped until the next frame.
            while (current.IsDone)
            {
                // The cursor stops at the last action, so _index never goes past the end of the
                // list.
                if (_index >= _actions.Count - 1)
                    break;
                _index++;
                current = _actions[_index];
                current.Begin();
            }
            return Finished();
        }

        /// <summary>
        /// Не используйте этот метод
        /// </summary>
        private bool Finished()
        {
            // The series is finished only once the last action is done.
            return _index == _actions.Count - 1 && _actions[_index].IsDone;
        }
    }
}
