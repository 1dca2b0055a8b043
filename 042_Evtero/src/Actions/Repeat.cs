/*
 * Restarts its child action each time the child finishes, raising Loop with the new count, and
 * finishes after TotalIterations completions. A TotalIterations of zero repeats without end.
 */
using System;

namespace Evtero.Actions
{
    public class Repeat : AbstractAction
    {
        public readonly  int TotalIterations;

        private  int _iteration;
        public readonly AbstractAction Action;


        public event Action<int> Loop;

        public Repeat(AbstractAction action, int iterations = 0)
        {
            Action = action;
            TotalIterations = iterations;
        }


        public int Iteration
        {
            get
            {
                return _iteration;
            }
        }

        public override void Begin()
        {
            base.Begin();
            _iteration = 0;
            Action.Begin();
        }

        public override void End()
        {
            Action.End();
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (Action.Step(lastupdatetime))
            {
                // With TotalIterations 3, the third completion makes the count 3 and ends the
                // repeat. With 0 the count grows on each loop and never equals 0.
                if (_iteration < TotalIterations || TotalIterations == 0)
                {
                    _iteration++;
                }

                if (_iteration == TotalIterations)
                {
                    return true;
                }
                else
                {
                    // The child restarts within the same step, but the rest of that step's time is
                    // not carried into the new round.
                    Action.Begin();
                    if (Loop != null)
                    {
                        Loop(Iteration);
                    }
                }
            }
            return false;
        }

 
    }
}
