/*
 * Plays interval actions one after another. Each Update goes straight to the base Advance with the
 * elapsed and last-update times, and its result decides completion.
 */
using System.Collections.Generic;

namespace Evtero.Actions.Interval {
    public class SequenceInterval : AbstractSequenceInterval {
        public SequenceInterval(params AbstractIntervalAction[] actions) : base(actions) {
        }
        
        public SequenceInterval(IReadOnlyList<AbstractIntervalAction> actions) : this(actions.GetArray()) {
        }
        
        protected override bool Update(float elapsedtime, float lastupdatetime) {
            return Advance(elapsedtime, lastupdatetime);
        }
    }
}
