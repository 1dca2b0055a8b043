namespace Evtero.Components.Fade
{
    /// <summary>
    /// How far a fade has gone: 0 faded out, 1 faded in.
    /// </summary>
    public class FadeProgress
    {
        public float Value;
    }
}
