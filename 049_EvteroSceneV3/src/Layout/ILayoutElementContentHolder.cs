/*
 * Contract for objects that take an AbstractNode as their content.
 */
namespace Evtero.Scene.V3.Layout
{
    public interface ILayoutElementContentHolder
    {
        void SetContent(AbstractNode node);
    }
}
