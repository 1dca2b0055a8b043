/*
 * When the interval begins, copies Active and Edge onto the attached hit tester if one is set;
 * with none, only the base Begin runs.
 */
using Evtero.Scene.HitTester;

namespace Evtero.Actions.Interval
{
    public class HitTesterAction : AbstractIntervalAction
    {
        public ImageHitTester HitTester;
        public bool Active;
        public byte Edge;

        public override void Begin()
        {
            base.Begin();
            if (HitTester != null)
            {
                HitTester.Active = Active;
                HitTester.Edge = Edge;
            }
        }
    }
}
