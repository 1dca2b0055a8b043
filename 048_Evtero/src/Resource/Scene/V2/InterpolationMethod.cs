namespace Evtero.Resource.Scene.V2
{
    /// <summary>
    /// How a keyframe goes on to the next one: None holds its value until the next frame, Linear
    /// blends toward it.
    /// </summary>
    public enum InterpolationMethod
    {
        None,
        Linear
    }
}
