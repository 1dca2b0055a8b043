/*
 * Simulates playback without audio output. Queued buffers are consumed one at a time on a
 * long-running background task, which waits out each buffer's play time and then reports the
 * buffer finished through DoBufferEnd. DoEnqueBuffer fills the queue from the caller's thread, so
 * both sides lock it. DoPlay starts the task with a fresh cancellation source; DoStop cancels it,
 * waits for the task to exit, then discards the queued buffers. The task learns of a pause by
 * reading State, not through DoPause.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evtero.Audio.NullAudio
{
    public class NullSourceVoice : SourceVoice
    {
        private readonly Queue<AudioBuffer> _audioBuffers;

        private CancellationTokenSource _cancellationTokenSource;
        private Task _playingTask;

        public NullSourceVoice(NullAudioDevice device, PcmFormat format)
            : base(device, format)
        {
            _audioBuffers = new Queue<AudioBuffer>();
        }

        Task EmulatePlay(CancellationToken token)
        {
            // The token is not passed to StartNew, so cancellation only ends the loop and the task
            // completes normally rather than ending up cancelled.
            return Task.Factory.StartNew(() =>
           {
               while (true)
               {
                   if (token.IsCancellationRequested) return;

                   AudioBuffer audioBuffer = null;
                   lock (_audioBuffers)
                   {
                       if (_audioBuffers.Count > 0)
                       {
                           audioBuffer = _audioBuffers.Dequeue();
                       }
                   }
                   if (audioBuffer == null)
                   {
                       // With nothing queued, it polls about every millisecond instead of
                       // blocking.
                       Thread.Sleep(1);
                       continue;
                   }
                   var nullAudioBuffer = (NullAudioBuffer)audioBuffer;

                   // Play time in whole milliseconds: 17640 bytes at 44100 Hz, 16-bit stereo gives
                   // 17640000 / 176400 = 100 ms.
                   int duration = (nullAudioBuffer.PcmDataSize * 1000) / (Format.SampleRate * (Format.Bits / 8) * Format.Channels);
                   double startTime = System.Diagnostics.Stopwatch.GetTimestamp() * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
                   while (true)
                   {
                       if (token.IsCancellationRequested) return;
                       var delta = (int)(System.Diagnostics.Stopwatch.GetTimestamp() * 1000.0 / System.Diagnostics.Stopwatch.Frequency - startTime);
                       if (State == SourceVoiceState.Paused)
                       {
                           // While paused, startTime moves forward by the elapsed time, so paused
                           // time never counts toward the duration.
                           startTime += delta;
                       }
                       else
                           if (delta >= duration)
                       {
                           break;
                       }
                       Thread.Sleep(1);
                   }

                   DoBufferEnd();
               }
           }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        protected override void DoEnqueBuffer(AudioBuffer buffer)
        {
            lock (_audioBuffers)
            {
                _audioBuffers.Enqueue(buffer);
            }
        }

        protected override void DoPlay()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _playingTask = EmulatePlay(_cancellationTokenSource.Token);
        }

        protected override void DoResume()
        {
        }

        protected override void DoPause()
        {
        }

        protected override void DoStop()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                // Blocks until the loop notices cancellation at its next check; a buffer cut off
                // this way gets no DoBufferEnd.
                _playingTask.Wait();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            lock (_audioBuffers)
            {
                // Cleared only after the task has stopped, so these buffers are dropped without
                // end notifications.
                _audioBuffers.Clear();
            }
        }

        protected override void SetOutputVoice(SubmixVoice oldVoice, SubmixVoice newVoice)
        {
        }

        protected override void SetVolume(float volume)
        {
        }
    }
}
