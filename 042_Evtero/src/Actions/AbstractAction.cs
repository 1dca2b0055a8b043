/*
 * Base for time-driven actions. Begin resets the clock and arms the action, and each Step then
 * adds the frame time multiplied by TimeScale and asks the subclass's Update whether the action is
 * finished. Finishing through Step or End raises Done at most once for each Begin.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Actions
{
    public abstract class AbstractAction
    {
        private  float _elapsed;

        public float TimeScale;

        public event Action Beginning;
        public event Action Done;

        /// <summary>
        /// Starts true, so Step on an action that was never begun returns true and does nothing
        /// until Begin is called.
        /// </summary>
        private bool _isDone = true;

        public static readonly IReadOnlyList<AbstractAction> EmptyActionList = EmptyArray<AbstractAction>.Instance;

        protected AbstractAction()
        {
            TimeScale = 1;
        }

        public float ElapsedTime
        {
            get
            {
                return _elapsed;
            }
        }

        public  bool Step(float time)
        {
            if (!_isDone)
            {
                // With TimeScale 2 and a 16 ms frame, elapsed grows by 32 and Update receives 32
                // as the last update time.
                _elapsed += time*TimeScale;

                if (Update(_elapsed, time*TimeScale))
                {
                    _isDone = true;
                    if (Done != null)
                    {
                        Done.Invoke();
                    }
                    return true;
                }
                return false;

            }

            return true;
        }

        public virtual void Begin()
        {
            _elapsed = 0;
            _isDone = false;
            if (Beginning != null)
            {
                Beginning.Invoke();
            }
        }

        public virtual void End()
        {
            if (!_isDone)
            {
                _isDone = true;
                if (Done != null)
                {
                    Done.Invoke();
                }
            }
        }

        public  bool IsDone
        {
            get
            {
                return _isDone;
            }
        }


        public virtual IReadOnlyList<AbstractAction> GetInnerActions()
        {
            return EmptyActionList;
        }

        /// <summary>
        /// Receives the scaled total since Begin and the scaled delta of this step, and returning
        /// true ends the action.
        /// </summary>
        protected abstract bool Update(float elapsedtime, float lastupdatetime);
    }
}
