/*
 * Returns a video decoder for a Stream, or an audio-synced one that also takes a SubmixVoice.
 */
using Evtero.Audio;
using Evtero.Video;
using System.IO;

namespace Evtero.Media
{
    public interface IVideoDecoderProvider
    {
        IVideoDecoder GetVideoDecoder(Stream stream);

        IAudioSyncedVideoDecoder GetAudioSyncedVideoDecoder(Stream stream, SubmixVoice voice);
    }
}
