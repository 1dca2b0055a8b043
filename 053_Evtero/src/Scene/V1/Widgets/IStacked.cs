/*
 * Exposes, read-only, the StackedLayout that an implementing type is arranged by.
 */
namespace Evtero.Scene.V1.Widgets
{
    public interface IStacked
    {
        StackedLayout Layout { get; }
    }
}
