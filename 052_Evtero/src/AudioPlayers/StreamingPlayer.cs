/*
 * Streaming playback hands a fixed ring of buffers to one voice and refills them as they finish.
 * PrepareVoice gets a voice for the decoder's format and makes the buffers once. DoPlay needs that
 * voice and those buffers, so PrepareVoice must have returned a voice before it runs. DoPlay
 * resets the end-of-data latch, fills and queues what data there is, and starts the voice.
 * OnBufferEnd then recycles each finished buffer on the device's thread, sharing _queued and
 * _endOfData with DoPlay under _bufferLock. DoStop unhooks and releases the voice, then rewinds
 * the decoder.
 */
using System.Collections.Generic;
using System.Threading;
using Evtero.Audio;
using Evtero.Threading;

namespace Evtero.AudioPlayers
{
    /// <summary>
    /// Plays what a decoder gives through a ring of audio buffers: each buffer that finishes is
    /// filled with the next data and queued again. At the end of the data a looping player seeks
    /// the decoder back to the start; otherwise it finishes once the queued buffers have played.
    /// </summary>
    public class StreamingPlayer : AbstractPlayer
    {
        private readonly int _bufferCount;
        private readonly int _bufferSize;
        /// <summary>
        /// Scratch space that ReadFull fills before Fill hands the bytes read to a buffer.
        /// </summary>
        private readonly byte[] _data;
        /// <summary>
        /// Buffers in the order they went to the voice; OnBufferEnd takes the head as the one that
        /// just finished.
        /// </summary>
        private readonly Queue<AudioBuffer> _queued = new Queue<AudioBuffer>();
        private readonly object _bufferLock = new object();
        private AudioBuffer[] _buffers;
        private SourceVoice _voice;
        private CancellationToken _token;
        /// <summary>
        /// Once set, Fill returns false until DoPlay clears it, so no buffer is refilled after the
        /// end.
        /// </summary>
        private bool _endOfData;

        public IAudioDecoder Decoder;

        public StreamingPlayer(AudioSupport support, IMarshaller marshaller, int bufferCount = 3, int bufferSize = 48000)
            : base(support, marshaller)
        {
            _bufferCount = bufferCount;
            _bufferSize = bufferSize;
            _data = new byte[bufferSize];
        }

        protected override SourceVoice PrepareVoice()
        {
            if (Decoder == null)
            {
                return null;
            }
            _voice = VoiceManager.GetVoice(Decoder.Format);
            // Buffers are made only on the first voice, so the count and size stay fixed for the
            // player's life.
            if (_voice != null && _buffers == null)
            {
                _buffers = new AudioBuffer[_bufferCount];
                for (int i = 0; i < _bufferCount; i++)
                {
                    _buffers[i] = AudioDevice.CreateAudioBuffer(_bufferSize);
                }
            }
            return _voice;
        }

        protected override void DoPlay(CancellationToken token)
        {
            _token = token;
            bool empty;
            // Filling under the lock keeps OnBufferEnd from seeing _queued half built.
            lock (_bufferLock)
            {
                _endOfData = false;
                _queued.Clear();
                _voice.BufferEnd += OnBufferEnd;
                foreach (AudioBuffer buffer in _buffers)
                {
                    if (!Fill(buffer))
                    {
                        // Stops at the first empty fill. With 72000 bytes of data and 48000-byte
                        // buffers, two buffers are queued (48000 and 24000 bytes) and the third
                        // finds nothing.
                        break;
                    }
                    _queued.Enqueue(buffer);
                    _voice.EnqueueBuffer(buffer);
                }
                empty = _queued.Count == 0;
            }
            // With no data at all the voice is never started and playback finishes at once.
            if (empty)
            {
                DoPlayingFinish(token);
                return;
            }
            _voice.Play();
        }

        /// <summary> Reads the next data into the buffer; false when there is none left. </summary>
        private bool Fill(AudioBuffer buffer)
        {
            if (_endOfData)
            {
                return false;
            }
            int size = ReadFull();
            // A looping player seeks only when a read yields nothing, so a short last buffer still
            // plays as it is; a stream that is still empty after the seek ends playback.
            if (size == 0 && Looping && Decoder.CanSeek())
            {
                Decoder.Seek(0);
                size = ReadFull();
            }
            if (size == 0)
            {
                _endOfData = true;
                return false;
            }
            buffer.SetData(Decoder.Format, _data, size);
            return true;
        }

        private int ReadFull()
        {
            int total = 0;
            // Read may return fewer bytes than asked, so reading repeats until the scratch array
            // is full or a read returns zero or less.
            while (total < _data.Length)
            {
                int read = Decoder.Read(_data, total, _data.Length - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Runs on the device's thread, under the buffer lock only: Stop holds the player lock while
        /// it waits for the device to let go of the voice.
        /// </summary>
        private void OnBufferEnd(SourceVoice voice)
        {
            bool finished = false;
            lock (_bufferLock)
            {
                // Ignores callbacks after cancellation, callbacks from a voice that is no longer
                // current, and callbacks when nothing is queued.
                if (_token.IsCancellationRequested || voice != _voice || _queued.Count == 0)
                {
                    return;
                }
                AudioBuffer played = _queued.Dequeue();
                if (Fill(played))
                {
                    _queued.Enqueue(played);
                    voice.EnqueueBuffer(played);
                }
                // Finishes only when no buffers remain. If two are queued when the data ends, the
                // first callback leaves one and the second leaves none.
                finished = _queued.Count == 0;
            }
            if (finished)
            {
                DoPlayingFinish(_token);
            }
        }

        protected override void DoStop()
        {
            SourceVoice voice = _voice;
            // _voice is cleared first, so a late OnBufferEnd fails the voice check and returns.
            _voice = null;
            if (voice != null)
            {
                voice.BufferEnd -= OnBufferEnd;
                VoiceManager.ReleaseVoice(voice);
            }
            lock (_bufferLock)
            {
                _queued.Clear();
            }
            // Rewinding makes the next DoPlay start from the beginning.
            if (Decoder != null && Decoder.CanSeek())
            {
                Decoder.Seek(0);
            }
        }

        protected override void DoPause()
        {
            _voice?.Pause();
        }

        protected override void DoResume()
        {
            _voice?.Resume();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Buffers are disposed only on explicit disposal, after the base class.
            if (disposing && _buffers != null)
            {
                foreach (AudioBuffer buffer in _buffers)
                {
                    buffer.Dispose();
                }
                _buffers = null;
            }
        }
    }
}
