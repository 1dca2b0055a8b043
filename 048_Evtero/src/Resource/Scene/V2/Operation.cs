namespace Evtero.Resource.Scene.V2
{
    /// <summary>
    /// How an action's value meets the property's value: it replaces it, is added to it, or
    /// multiplies it.
    /// </summary>
    public enum Operation
    {
        Set,
        Add,
        Mult
    }
}
