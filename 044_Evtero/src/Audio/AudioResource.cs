namespace Evtero.Audio
{
    /// <summary>
    /// Base class for all audio resources
    /// </summary>
    public abstract class AudioResource : DisposableResource
    {
        /// <summary>
        /// The device that owns this resource.
        /// </summary>
        public readonly IAudioDevice AudioDevice;

        protected AudioResource(IAudioDevice audioDevice)
        {
            this.AudioDevice = audioDevice;
        }
    }
}
