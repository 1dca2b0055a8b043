/*
 * Base for cursors that wrap a game component as their view; the view is hidden on construction,
 * and subclasses decide how a base line offset positions it.
 */
using Evtero;
using Evtero.Components;
using Evtero.Events;

using Evtero.Scene;
namespace Evtero.Scene
{
    public abstract class AbstractCursor<T> : ICursor<T> where T : GameComponent
    {
        public readonly T CursorView;

        protected AbstractCursor(T cursorView)
        {
            CursorView = cursorView;
            CursorView.Visible = false;
        }

        public T View
        {
            get
            {
                return CursorView;
            }
        }

        public abstract void SetBaseOffset(int baseLine);
    }
}
