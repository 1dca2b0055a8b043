/*
 * Base for hit testers: HitTest decides whether a point belongs to a component, Active starts
 * true, and the lifecycle hooks default to doing nothing.
 */
using Evtero;
using Evtero.Components;
using System.Threading.Tasks;

namespace Evtero.Scene.HitTester
{
    public abstract class AbstractHitTester
    {
        public bool Active;

        protected AbstractHitTester()
        {
            Active = true;
        }

        public abstract bool HitTest(Vector2D localLocation, Vector2D worldLocation);

        public virtual void Initialize() { }

        public virtual Task InitializeAsync() { return Task.CompletedTask; }

        public virtual void Deinitialize() { }
    }
}
