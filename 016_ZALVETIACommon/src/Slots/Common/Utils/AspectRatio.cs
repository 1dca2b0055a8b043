namespace Slots.Common.Utils
{
    /// <summary>
    /// The shape of the screen the lobby shows on: a wide screen or a 4:3 one (a tablet's).
    /// </summary>
    public enum AspectRatio
    {
        Aspect16X9,
        Aspect4X3
    }
}
