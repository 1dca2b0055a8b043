/*
 * Contract for showing and hiding a scroll bar.
 */
using Evtero;
using Evtero.Components;

using Evtero.Scene;
namespace Evtero.Scene
{
    public abstract class ScrollBarHideBehavior
    {
        public abstract void Show();

        public abstract void Hide();
    }
}
