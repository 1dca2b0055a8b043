/*
 * Child actions grouped by a Parallel action or by legacy animation conversion.
 */
namespace Evtero.Resource.Scene.V2
{
    public class ParallelActionResource
    {
        public object[] Actions;
    }
}
