namespace Evtero.Resource.Scene.V2
{
    /// <summary>
    /// Whether one child state is active at a time, or all of them together.
    /// </summary>
    public enum ChildMode
    {
        Exclusive,
        Parallel
    }
}
