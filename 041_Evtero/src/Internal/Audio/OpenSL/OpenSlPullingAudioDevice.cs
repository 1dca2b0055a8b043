/*
 * Plays sound through OpenSL by polling. The constructor creates the engine and the mastering
 * voice, then starts a thread that every 5 ms locks the shared voice list and has each source
 * voice check its player's buffer state. A voice's volume is always combined with the mastering
 * volume, and a mastering change re-applies it to each voice under the same lock. Dispose stops
 * and joins that thread before it releases the engine.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero.Audio;
using Evtero.Audio.VolumeBasedMixVoices;
using Evtero.Internal.NativeBindings.OpenSL;
using Evtero.Utils;


namespace Evtero.Internal.Audio.OpenSL
{
    public class OpenSlPullingAudioDevice : AbstractAudioDevice
    {
        private readonly Thread _thread;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IntPtr _engine;

        public OpenSlPullingAudioDevice()
        {
            SL.CreateEngine(out _engine);

            MasteringVoice = new VolumeBasedMasteringVoice(this);
            MasteringVoice.VolumeChanged += MasteringVoice_VolumeChange;

            _cancellationTokenSource = new CancellationTokenSource();
            _thread = new Thread(
                () =>
                {
                    Pooling(AllAudioVoices, _cancellationTokenSource.Token);
                }
            );

            _thread.Start();
        }

        private void MasteringVoice_VolumeChange(float volume)
        {
            lock (AllAudioVoices)
            {
                for (int i = 0; i < AllAudioVoices.Count; i++)
                {
                    // Every entry must be an OpenSlPullingSourceVoice; any other voice type in the
                    // list makes this cast throw inside the lock.
                    var voice = (OpenSlPullingSourceVoice)AllAudioVoices[i];
                    SetVolume(voice.Player, voice.NativeVolume);
                }
            }
        }


        public void DoneSlPlayer(IntPtr player)
        {
            SL.PlayerDone(player);
        }


        public void SetBuffer(IntPtr player, IntPtr data, int size)
        {
            SL.SetBuffer(player, data, size);
        }


        public virtual void Play(IntPtr player)
        {
            SL.Play(player);
        }


        public virtual void Pause(IntPtr player)
        {
            SL.Pause(player);
        }


        public virtual void Stop(IntPtr player)
        {
            SL.Stop(player);
            // Stop also clears the player's queue, a step Pause leaves out.
            SL.ClearQueue(player);
        }

        public void SetVolume(IntPtr player, float volume)
        {
            volume = volume * MasteringVoice.Volume;
            // Converts linear gain to hundredths of a decibel: a gain of 0.5 gives log10(0.5) *
            // 2000, about -602, and a gain of 1.0 gives 0.
            float vol = (float)(Math.Log10(volume) * 20 * 100);
            // After clamping to -32768..0, a gain above 1 gives a positive value that is cut to 0,
            // and a gain of 0 gives negative infinity, which ends at -32768.
            vol = MathHelper.Clamp(vol, -32768, 0);
            SL.SetVolume(player, (short)vol);
        }


        public override AudioDeviceInfo Info => new AudioDeviceInfo {RenderingApi = AudioRenderingApi.OpenSl};


        protected override SourceVoice CreateSourceVoiceInternal(PcmFormat format)
        {
            OpenSlPullingSourceVoice retVal = null;
            // The sample rate is multiplied by 1000 before the cast, so 44100 is passed as
            // 44100000.
            SL.CreatePlayer(_engine, out var player, format.Channels, (SL.SampleFormat)format.Bits, (SL.SamplingRate)(format.SampleRate * 1000));

            if (player != IntPtr.Zero)
            {
                SL.RegisterFinishBufferCallback(player);
                retVal = new OpenSlPullingSourceVoice(this, format, player);
            }

            // Returns null when the native player could not be created.
            return retVal;
        }


        public override SubmixVoice CreateSubmixVoice()
        {
            return new VolumeBasedSubmixVoice(this);
        }


        public override AudioBuffer CreateAudioBuffer(int size)
        {
            return new OpenSlAudioBuffer(size);
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _cancellationTokenSource.Cancel();
                // Cancel only stops the loop at its next check, so Join can wait for one sweep
                // plus the 5 ms sleep; the engine is released only after the thread has ended.
                _thread.Join();
                _cancellationTokenSource.Dispose();

                SL.EngineDone(_engine);
            }
        }


        internal static SL.BufferState CheckBufferStatus(IntPtr player)
        {
            SL.GetBufferState(player, out var bufferState);
            return bufferState;
        }


        private static void Pooling(IReadOnlyList<AudioVoice> allAudioVoices, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                lock (allAudioVoices)
                {
                    for (int i = 0; i < allAudioVoices.Count; i++)
                    {
                        ((OpenSlPullingSourceVoice)allAudioVoices[i]).CheckBufferStatus();
                    }
                }

                Thread.Sleep(5);
            }
        }
    }
}
