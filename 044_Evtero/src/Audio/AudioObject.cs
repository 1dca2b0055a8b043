namespace Evtero.Audio
{
    /// <summary>
    /// Base class for all audio objects
    /// </summary>
    public abstract class AudioObject : Disposable
    {
        /// <summary>
        /// The device this object was created for.
        /// </summary>
        public readonly IAudioDevice AudioDevice;

        protected AudioObject(IAudioDevice audioDevice)
        {
            this.AudioDevice = audioDevice;
        }
    }
}
