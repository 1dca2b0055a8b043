/*
 * Produces the Style for a given widget, with a content manager passed in for loading.
 */
using Evtero.Content;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public interface IStyleFactory
    {
        Style GetStyle(Widget widget, IContentManager cm);
    }
}
