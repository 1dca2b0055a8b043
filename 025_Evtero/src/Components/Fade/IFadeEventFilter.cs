using Evtero.Events;

namespace Evtero.Components.Fade
{
    /// <summary>
    /// Decides whether an event stops at a fading node, given where its fade is; true stops it.
    /// </summary>
    public interface IFadeEventFilter
    {
        bool FilterEvent(object node, Event e, FadeStatus status);
    }
}
