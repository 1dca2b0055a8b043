/*
 * Drives one native OpenSL player as a volume-based source voice and feeds it PCM buffers one at a
 * time from a queue. Enqueued buffers wait in _buffers, and the head of the queue is the buffer
 * last handed to the player. CheckBufferStatus drops the head once the player reports it finished,
 * submits the next buffer and raises the buffer-end notification. Play, pause, resume, stop,
 * volume and disposal are passed to the owning OpenSlPullingAudioDevice with the player handle.
 */
using System.Collections.Generic;
using Evtero.Audio;
using Evtero.Audio.VolumeBasedMixVoices;

namespace Evtero.Internal.Audio.OpenSL
{
    public class OpenSlPullingSourceVoice : VolumeBasedSourceVoice
    {
        internal readonly nint Player;
        /// <summary>
        /// Every access locks the queue itself; the head entry is the submitted buffer, and later
        /// entries wait their turn.
        /// </summary>
        private readonly Queue<OpenSlAudioBuffer> _buffers;
        /// <summary>
        /// Last volume sent to the native player; starts at full volume.
        /// </summary>
        internal float NativeVolume = 1.0f;

        public OpenSlPullingSourceVoice(OpenSlPullingAudioDevice device, PcmFormat format, nint player) : base(device, format)
        {
            _buffers = new Queue<OpenSlAudioBuffer>();
            Player = player;

            // Pushes the voice's current Volume to the new player so the two agree from the start.
            device.SetVolume(Player, Volume);
        }

        internal void CheckBufferStatus()
        {
            var isEnd = false;
            OpenSlAudioBuffer buffer = null;

            lock (_buffers)
            {
                var state = OpenSlPullingAudioDevice.CheckBufferStatus(Player);
                // Only a finished-buffer state advances the queue. With an empty queue a finish
                // report is ignored and no buffer end is raised.
                if (state == NativeBindings.OpenSL.SL.BufferState.SL_PLAYSTATE_BUFFER_FINISH)
                {
                    if (_buffers.Count > 0)
                    {
                        isEnd = true;
                        // Example: with A and B queued and A finished, A is dequeued and B is
                        // peeked but not removed, so B stays at the head while it plays.
                        _buffers.Dequeue();
                        if (_buffers.Count > 0)
                        {
                            buffer = _buffers.Peek();
                        }
                    }
                }
            }

            // The submit and DoBufferEnd run after the lock is released, so neither runs while
            // _buffers is held.
            if (buffer != null)
            {
                ((OpenSlPullingAudioDevice)AudioDevice).SetBuffer(Player, buffer.Data, buffer.DataSize);
            }

            if (isEnd)
            {
                DoBufferEnd();
            }
        }

        protected override void DoEnqueBuffer(AudioBuffer buffer)
        {
            lock (_buffers)
            {
                // Only a buffer entering an empty queue is submitted right away; later ones are
                // submitted by CheckBufferStatus as each earlier buffer finishes.
                if (_buffers.Count == 0)
                {
                    var openSlBuffer = (OpenSlAudioBuffer)buffer;
                    ((OpenSlPullingAudioDevice)AudioDevice).SetBuffer(Player, openSlBuffer.Data, openSlBuffer.DataSize);
                }

                _buffers.Enqueue((OpenSlAudioBuffer)buffer);
            }
        }

        protected override void DoPlay()
        {
            ((OpenSlPullingAudioDevice)AudioDevice).Play(Player);
        }

        protected override void DoPause()
        {
            ((OpenSlPullingAudioDevice)AudioDevice).Pause(Player);
        }

        protected override void DoResume()
        {
            ((OpenSlPullingAudioDevice)AudioDevice).Play(Player);
        }

        protected override void DoStop()
        {
            ((OpenSlPullingAudioDevice)AudioDevice).Stop(Player);
            lock (_buffers)
            {
                // Emptying the queue after stopping makes the next enqueued buffer go straight to
                // the player.
                _buffers.Clear();
            }
        }

        protected override void SetVolumeToSource(float volume)
        {
            NativeVolume = volume;
            ((OpenSlPullingAudioDevice)AudioDevice).SetVolume(Player, NativeVolume);
        }

        protected override void Dispose(bool disposing)
        {
            // The native player is released only on explicit disposal.
            if (disposing)
            {
                ((OpenSlPullingAudioDevice)AudioDevice).DoneSlPlayer(Player);
            }

            base.Dispose(disposing);
        }
    }
}
