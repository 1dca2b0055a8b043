/*
 * Steps all child actions together with the same scaled delta and finishes when every child
 * reports done. Begin and End are forwarded to every child.
 */
using System.Collections.Generic;

namespace Evtero.Actions
{
    public class Parallel : AbstractAction
    {
        public readonly AbstractAction[] ChildActions;

        

        public Parallel(params AbstractAction[] actions)
        {
            ChildActions = actions;
        }

        public Parallel(IReadOnlyList<AbstractAction> actions) : this(ArrayUtils.GetArray(actions))
        {
        }

        public override void Begin()
        {
            base.Begin();
            
            for (int i = 0, c = ChildActions.Length; i < c; i++)
            {
                ChildActions[i].Begin();
            }
        }

        public override void End()
        {
            for (int i = 0, c = ChildActions.Length; i < c; i++)
            {
                ChildActions[i].End();
            }
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            bool allDone = true;
            for (int i = 0; i < ChildActions.Length; ++i)
            {
                // Uses &= rather than && so every child is stepped each frame. A child that has
                // already finished keeps returning true from Step without updating.
                allDone &= ChildActions[i].Step(lastupdatetime);

            }
            return allDone;
        }

        public override IReadOnlyList<AbstractAction> GetInnerActions()
        {
            return ChildActions;
        }
    }
}
