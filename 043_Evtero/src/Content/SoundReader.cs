/*
 * Loads a whole sound into an audio buffer on the platform's audio device. The media providers
 * supply a decoder for the resource stream, ReadSound pulls all PCM data into memory and uploads
 * it, and the decoder is disposed afterwards. The async form runs the same work on the thread
 * pool.
 */
using Evtero.Audio;
using Evtero.Media;
using Evtero.Utils;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class SoundReader : IContentTypeReader<SoundResource>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance)
        {
            return await ReadTypeAsync(context, instance);
        }

        public virtual SoundResource ReadType(TypeReaderContext context, object instance)
        {
            var platform = context.Support.Platform;
            // The stream is wrapped with AsNotOwningStream before being handed to the decoder,
            // which this using block disposes once the sound has been read.
            using (var decoder = context.Support.MediaProviders.GetProvider<IAudioDecoderProvider>().GetAudioDecoder(context.Stream.AsNotOwningStream()))
            {
                return ReadSound(decoder, platform.AudioDevice);
            }
        }

        public Task<SoundResource> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            return Task.Run(() => ReadType(context, instance));
        }

        public static SoundResource ReadSound(IAudioDecoder decoder, IAudioDevice audioDevice)
        {
            if (null != decoder)
            {
                // The entire decoded PCM is held in one array of PcmLength bytes, which is then
                // copied into the device buffer in one SetData call.
                var buffer = new byte[decoder.PcmLength];
                var format = decoder.Format;
                // Only one Read call is made, and its return count is not checked, so the decoder
                // is expected to fill the full PcmLength in a single call.
                decoder.Read(buffer, 0, (int)decoder.PcmLength);

                var audioBuffer = audioDevice.CreateAudioBuffer(buffer.Length);
                audioBuffer.SetData(format, buffer, buffer.Length);

                return new SoundResource(audioDevice, format, audioBuffer);
            }

            // A null decoder, meaning the stream's format was not recognised, yields null rather
            // than an exception.
            return null;
        }
    }
}
