/*
 * Runs a list of interval actions one after another as one interval action. Begin starts the first
 * child. Each Update steps the current child, and when it is done, moves on and begins the next
 * one, possibly several in one update. End forces any children that have not run through Begin and
 * End so their final effects still apply. The shared _index ties these calls together.
 */
namespace Evtero.Actions
{
    using Evtero.Actions.Interval;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class SeriesAction : AbstractIntervalAction
    {
        /// <summary>
        /// Stores the caller's list itself, not a copy, so changes made to that list later change
        /// the series.
        /// </summary>
        private readonly IList<AbstractIntervalAction> _actions;
        private int _index;

        public SeriesAction(IList<AbstractIntervalAction> actions)
        {
            this._index = 0;
            this._actions = actions;
        }

        public SeriesAction(params AbstractIntervalAction[] actions) : this((IList<AbstractIntervalAction>) actions)
        {
        }

        public override void Begin()
        {
            base.Begin();
            this._index = 0;
            // The series needs at least one action: with an empty list, indexing element 0 throws.
            this._actions[this._index].Begin();
        }

        public override void End()
        {
            // Ending early finishes the current child, then begins and ends each later child in
            // order, and leaves _index on the last child.
            if (!base.IsDone)
            {
                this._actions[this._index].End();
                for (int i = this._index + 1; i < this._actions.Count; i++)
                {
                    this._actions[i].Begin();
                    this._actions[i].End();
                }
                this._index = this._actions.Count - 1;
            }
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            AbstractIntervalAction action = this._actions[this._index];
            action.Step(lastupdatetime);
            // Keeps advancing while the action just begun already reports done, and stops at the
            // last child so _index never passes Count - 1.
            while (action.IsDone)
            {
                if (this._index >= (this._actions.Count - 1))
                {
                    break;
                }
                this._index++;
                action = this._actions[this._index];
                action.Begin();
            }
            // Done only when the last child is current and finished. For example, with 3 children,
            // _index must be 2 and child 2 must be done.
            return ((this._index == (this._actions.Count - 1)) && this._actions[this._index].IsDone);
        }

        public ReadOnlyCollection<AbstractIntervalAction> ChildActions
        {
            get
            {
                return new ReadOnlyCollection<AbstractIntervalAction>(this._actions);
            }
        }
    }
}
