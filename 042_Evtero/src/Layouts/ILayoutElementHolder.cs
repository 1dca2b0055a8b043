/*
 * Lets an object expose the ILayoutElement that stands for it in layouts.
 */
namespace Evtero.Layouts
{
    public interface ILayoutElementHolder
    {
        ILayoutElement LayoutElementInterface { get; }
    }
}
