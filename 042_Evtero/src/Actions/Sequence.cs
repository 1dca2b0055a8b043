/*
 * ArrayUtils turns a read-only list into an array, returning an array argument as it is and
 * copying anything else. Sequence runs child actions in order. When the current child finishes,
 * the sequence begins the next child and reports not done, so that child first steps in the
 * following frame. The sequence is done when the last child finishes, and End completes the
 * current child plus each remaining one.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Actions
{
    public static class ArrayUtils
    {

        public static T[] GetArray<T>(IReadOnlyList<T> list)
        {
            // An array argument is shared, not copied, so later writes to it reach the action that
            // holds it.
            T[] array = list as T[];
            if (array != null)
            {
                return array;
            }

            ICollection<T> collection = list as ICollection<T>;
            if (collection != null)
            {
                var arr = new T[collection.Count];
                collection.CopyTo(arr, 0);
                return arr;
            }
            else
            {
                var arr = new T[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    arr[i] = list[i];
                }
                return arr;
            }
        }
    }

    public class  Sequence : AbstractAction
    {
        private int _index;
        
        public readonly AbstractAction[] ChildActions;
        
        public Sequence(params AbstractAction[] actions)
        {
            _index = 0;

            ChildActions = actions;
        }

        public Sequence(IReadOnlyList<AbstractAction> actions) : this(ArrayUtils.GetArray(actions))
        {
            
        }
        public override void Begin()
        {
            base.Begin();
            _index = 0;
            // Needs at least one child, because Begin accesses index 0 directly.
            ChildActions[_index].Begin();
        }

        public override void End()
        {
            if (!IsDone)
            {
                ChildActions[_index].End();
                // Each skipped child is begun and then ended, so children that act on End, such as
                // FuncAction, still run their effect.
                for (int i = _index + 1; i < ChildActions.Length; i++)
                {
                    ChildActions[i].Begin();
                    ChildActions[i].End();
                }

                _index = ChildActions.Length - 1;

            }
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (ChildActions[_index].Step(lastupdatetime))
            {
                if (_index < ChildActions.Length - 1)
                {
                    _index++;
                    ChildActions[_index].Begin();
                    // The finished child's leftover time is not passed to the next child, unlike
                    // in AbstractSequenceInterval.Advance.
                    return false;
                }

                return true;
            }
            return false;
        }


        public override IReadOnlyList<AbstractAction> GetInnerActions()
        {
            return ChildActions;
        }
    }
}
