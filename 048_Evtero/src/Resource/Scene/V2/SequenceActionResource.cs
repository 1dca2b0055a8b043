/*
 * Child actions of a Sequence action, kept in their JSON order.
 */
namespace Evtero.Resource.Scene.V2
{
    public class SequenceActionResource
    {
        public object[] Actions;
    }
}
