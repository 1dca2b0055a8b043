using System;

namespace Evtero.Audio
{
    /// <summary>
    /// Factory and owner for voices and buffers on one audio back end.
    /// </summary>
    public interface IAudioDevice : IDisposable
    {
        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>
        /// The info.
        /// </value>
        AudioDeviceInfo Info { get; }
        /// <summary>
        /// Creates the source voice.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>SourceVoice.</returns>
        SourceVoice CreateSourceVoice(PcmFormat format);
        /// <summary>
        /// Creates the submix voice.
        /// </summary>
        /// <returns>SubmixVoice.</returns>
        SubmixVoice CreateSubmixVoice();
        /// <summary>
        /// Creates the audio buffer.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>AudioBuffer.</returns>
        AudioBuffer CreateAudioBuffer(int size);
        /// <summary>
        /// Gets the mastering voice.
        /// </summary>
        /// <value>The mastering voice.</value>
        MasteringVoice MasteringVoice { get; }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        void Pause();

        /// <summary>
        /// Unpauses this instance.
        /// </summary>
        void Resume();
    }
}
