namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Drawing as it is: texture (or vertex colour) only.
    /// </summary>
    public interface INull
    {
    }

    /// <summary>
    /// Sampling a texture that the platform fills from outside (a video surface).
    /// </summary>
    public interface IExternalTexture
    {
    }

    /// <summary>
    /// Converting an external (OES) video texture into an ordinary one.
    /// </summary>
    public interface IOesConversion
    {
    }
}
