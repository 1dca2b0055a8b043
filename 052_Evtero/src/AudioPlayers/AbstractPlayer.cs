/*
 * Runs a playback state machine (Stopped, Playing, Paused, Disposed) under one lock, while derived
 * classes supply the voice through PrepareVoice and do the real work in DoPlay, DoPause, DoResume
 * and DoStop. Play sends the prepared voice into the submix for the current category at the
 * current volume and passes DoPlay a fresh cancellation token. When playback ends, a derived class
 * calls DoPlayingFinish, which queues a check through the marshaller. If the run was not cancelled
 * in the meantime, that check stops the player and raises PlayingFinished. Stop cancels the token,
 * so a finish check still queued for that run does nothing.
 */
using System.Threading;
using Evtero.Audio;
using Evtero.Dev;
using Evtero.Threading;

namespace Evtero.AudioPlayers
{
    public abstract class AbstractPlayer : AudioObject
    {
        public readonly VoiceManager VoiceManager;
        public readonly SubmixVoiceManager SubmixVoiceManager;
        private readonly IMarshaller _marshaller;
        private VoiceCategory _voiceCategory;
        private SubmixVoice _submixVoice;

        /// <summary>
        /// Guards the state and the voice and token fields; it is protected, so derived classes can
        /// lock on the same object.
        /// </summary>
        protected readonly object StateLock;

        private SourceVoice _audioVoice;
        /// <summary>
        /// A new source is created by each Play and disposed by Stop, and its token ties a queued
        /// finish check to the run that started it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private PlayerState _state;
        private float _volume;

        /// <summary>
        ///     Indicates if a source voice loop will be played
        /// </summary>
        public bool Looping;

        protected AbstractPlayer(AudioSupport support, IMarshaller marshaller) : base(support.AudioDevice)
        {
            VoiceManager = support.VoiceManager;
            SubmixVoiceManager = support.SubmixVoiceManager;
            _marshaller = marshaller;
            Looping = false;
            StateLock = new object();
            _volume = 1.0f;
            VoiceCategory = VoiceCategory.Default;
        }

        public VoiceCategory VoiceCategory
        {
            get { return _voiceCategory; }
            set
            {
                // Only a real change of category looks up a new submix voice; a voice already
                // playing keeps its OutputVoice, so the change takes effect on the next Play.
                if (_voiceCategory != value)
                {
                    _voiceCategory = value;
                    _submixVoice = SubmixVoiceManager.GetVoice(_voiceCategory);
                }
            }
        }

        /// <summary>
        /// Returns true only when the player was Stopped and PrepareVoice returned a voice; if it
        /// is playing, paused or disposed, or no voice is returned, nothing changes and false is
        /// returned.
        /// </summary>
        public bool Play()
        {
            lock (StateLock)
            {
                if (_state == PlayerState.Stopped)
                {
                    _audioVoice = PrepareVoice();

                    if (_audioVoice != null)
                    {
                        _state = PlayerState.Playing;

                        _audioVoice.OutputVoice = _submixVoice;
                        _audioVoice.Volume = _volume;

                        _cancellationTokenSource = new CancellationTokenSource();
                        DoPlay(_cancellationTokenSource.Token);
                        
                        return true;
                    }
                }
            }

            return false;
        }

        public void Pause()
        {
            lock (StateLock)
            {
                if (_state == PlayerState.Playing)
                {
                    _state = PlayerState.Paused;
                    DoPause();
                }
            }
        }

        public void Resume()
        {
            lock (StateLock)
            {
                if (_state == PlayerState.Paused)
                {
                    _state = PlayerState.Playing;
                    DoResume();
                }
            }
        }

        public void Stop()
        {
            lock (StateLock)
            {
                // Calling Stop when already Stopped or Disposed does nothing, so repeated calls
                // and Dispose after Stop are no-ops.
                if (_state != PlayerState.Stopped && _state != PlayerState.Disposed)
                {
                    _state = PlayerState.Stopped;

                    // Cancelling before DoStop means a finish check that is already queued sees
                    // the cancellation and neither calls Stop again nor raises PlayingFinished.
                    _cancellationTokenSource.Cancel();
                    DoStop();
                    _cancellationTokenSource.Dispose();
                   
                    _audioVoice = null;
                }
            }
        }

        public float Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    // The field is read once into a local, so a Stop that clears it between the
                    // check and the assignment cannot cause a null dereference; with no voice, the
                    // value is just kept for the next Play.
                    var voice = _audioVoice;
                    if (voice != null)
                        voice.Volume = _volume;
                }
            }
        }

        public PlayerState State
        {
            get { return _state; }
        }

        public event System.Action PlayingFinished;

        protected abstract SourceVoice PrepareVoice();

        protected abstract void DoPlay(CancellationToken token);

        protected void DoPlayingFinish(CancellationToken token)
        {
            _marshaller.MarshalAsync(() =>
                {
                    bool finished = false;
                    // Stop takes StateLock again on the same thread, which Monitor allows; the
                    // token check and the Stop happen together under one lock.
                    lock (StateLock)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            Stop();
                            finished = true;
                        }
                    }

                    // The event is raised after the lock is released, so handlers run without
                    // holding StateLock.
                    if (finished)
                    {
                        if (PlayingFinished != null)
                            PlayingFinished();

                        Log.Debug("{0} playing finished", GetType().Name);
                    }
                });
        }

        protected abstract void DoStop();
        protected abstract void DoPause();
        protected abstract void DoResume();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop runs first, then the state becomes Disposed; after that Play, Pause, Resume
                // and Stop all do nothing, because none of them accept Disposed.
                Stop();
                
                lock (StateLock)
                {
                    _state = PlayerState.Disposed;
                }
            }
        }
    }
}
