/*
 * Runs interval actions one after another as a single interval whose duration is the sum of the
 * children's durations. Advance, called by subclasses, steps the current child and also moves
 * through any children that finish within the same frame. StepBackTo rewinds to the child covering
 * an earlier time. End ends the current child, then begins and ends each remaining child so their
 * end effects still happen.
 */
namespace Evtero.Actions.Interval
{
    public abstract class AbstractSequenceInterval : AbstractIntervalAction
    {
        private readonly float[] _times;

        private int _index;

        public readonly AbstractIntervalAction[] ChildActions;
        public AbstractSequenceInterval(params AbstractIntervalAction[] actions)
        {
            _index = 0;

            ChildActions = actions;
            _times = new float[actions.Length];
            // Starts from this action's own duration, which is zero here. With children of 100, 0
            // and 50 ms, the start offsets are 0, 100 and 100 and the total is 150.
            var sum = DurationInMilliseconds;
            for (var i = 0; i < actions.Length; i++)
            {
                _times[i] = sum;
                sum += actions[i].DurationInMilliseconds;                
            }
            DurationInMilliseconds = sum;
        }

        public override void Begin()
        {
            base.Begin();
            _index = 0;
            ChildActions[_index].Begin();
        }

        public override void End()
        {
            if (!IsDone)
            {
                ChildActions[_index].End();
                for (int i = _index + 1; i < ChildActions.Length; i++)
                {
                    ChildActions[i].Begin();
                    ChildActions[i].End();
                }

                _index = ChildActions.Length - 1;
            }

            base.End();
        }

        protected bool Advance(float elapsedtime, float lastupdatetime)
        {
            var current = ChildActions[_index];
            while (current.Step(lastupdatetime))
            {
                if (_index < ChildActions.Length - 1)
                {
                    _index++;
                    current = ChildActions[_index];
                    current.Begin();
                    // The newly begun child first steps by the time past its start offset. With
                    // offsets 0 and 100 and an elapsed time of 130, the child gets 30; a negative
                    // result is clamped to 0.
                    lastupdatetime = elapsedtime - _times[_index];
                    if (lastupdatetime < 0) lastupdatetime = 0;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        protected void StepBackTo(float targetTime)
        {
            while (targetTime < _times[_index])
            {
                _index--;
            }
            var current = ChildActions[_index];

            current.Begin();
            current.Step(targetTime - _times[_index]);
        }

        public override System.Collections.Generic.IReadOnlyList<AbstractAction> GetInnerActions()
        {
            return ChildActions;
        }
    }
}
