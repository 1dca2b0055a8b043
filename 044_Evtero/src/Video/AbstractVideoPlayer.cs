using System;
using System.Numerics;

namespace Evtero.Video {
    /// <summary>
    ///     Базовый видеоплеер.
    /// </summary>
    public abstract class AbstractVideoPlayer : Disposable, IVideoPlayer {
        /// <summary>
        ///     Формат <see cref="VideoFrame" />, используемого плеером.
        /// </summary>
        public abstract VideoFrameFormat FrameFormat { get; }

        /// <summary>
        ///     Битрейт видеопотока.
        /// </summary>
        public abstract int IncomingBitrate { get; }

        /// <summary>
        ///     Размер видеопотока.
        /// </summary>
        public abstract Size IncomingResolution { get; }

        /// <summary>
        ///     Общая громкость.
        /// </summary>
        public abstract float Volume { get; set; }

        /// <summary>
        ///     Текущая позиция плейбэка, мс. <seealso cref="Duration" />.
        /// </summary>
        /// <remarks>
        /// Некоторые плееры могут неточно устанавливать позицию плейбэка, особенно если исходный файл сжат. 
        /// Не устанавливайте это свойство во время воспроизведения.
        /// </remarks>
        public abstract long PlaybackPosition { get; set; }

        /// <summary>
        ///     Время видеопотока, мс.
        /// </summary>
        public abstract long Duration { get; }

        /// <summary>
        ///     Запускает воспроизведение.
        /// </summary>
        /// <remarks>
        /// Запуск воспроизведение с ошибочной конфигурацией может привести в крэшам.
        /// </remarks>
        public abstract void Play();

        /// <summary>
        ///     Приостановливает воспроизведение.
        /// </summary>
        public abstract void Pause();

        /// <summary>
        ///     Возвращает текущий видеокадр, или null, если кадр на данный момент отсутствует.
        /// </summary>
        public abstract VideoPlayerFrame GetFrame();

        /// <summary>
        ///     Происходит, когда видеопоток закончился.
        /// </summary>
        public event Action MediaEnded;

        /// <summary>
        ///     Происходит при ошибке декодирования.
        /// </summary>
        public event Action<VideoPlayerError> MediaFailed;

        /// <summary>
        ///     Происходит, когда доступен новый видеокадр.
        /// </summary>
        public event Action FrameAvailable;

        /// <summary>
        /// Set before OnInitialize runs and cleared only after OnDeinitialize returns, so repeated
        /// Initialize or Deinitialize calls are no-ops. A throwing OnInitialize still leaves the
        /// player marked initialized.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Возвращает, был ли плеер инициализирован.
        /// </summary>
        public bool IsInitialized { get => _isInitialized; }

        /// <summary>
        /// Размер видеокадра.
        /// </summary>
        public Size FrameBounds { get; set; }

        protected AbstractVideoPlayer() {
            _isInitialized = false;
        }

        /// <summary>
        ///     Инициализирует видеоплеер.
        /// </summary>
        public void Initialize() {
            // Guard makes Initialize idempotent: OnInitialize runs at most once per initialized
            // period.
            if (!_isInitialized) {
                _isInitialized = true;
                OnInitialize();
            }
        }

        /// <summary>
        /// Деинициализирует видеоплеер.
        /// </summary>
        public void Deinitialize() {
            // OnDeinitialize runs before the flag is cleared, so the override still sees
            // IsInitialized as true.
            if (_isInitialized) {
                OnDeinitialize();
                _isInitialized = false;
            }
        }

        /// <summary>
        ///     Останавливает воспроизведение и перемещает позицию воспроизведения в начало видеопотока.
        /// </summary>
        public void Stop() {
            // Pause comes first so the position setter is never hit during playback, which the
            // PlaybackPosition remarks forbid.
            Pause();
            PlaybackPosition = 0;
        }

        /// <summary>
        /// Returns false when the player cannot take the given source; TryUpdateDataSource forwards
        /// the result unchanged.
        /// </summary>
        protected abstract bool OnUpdateDataSource(VideoPlayerDataSource playerDataSource);

        public bool TryUpdateDataSource(VideoPlayerDataSource playerDataSource) => OnUpdateDataSource(playerDataSource);

        protected abstract void OnInitialize();

        protected abstract void OnDeinitialize();

        /// <summary>
        /// Handlers run on the calling thread; with no subscribers the event is skipped.
        /// </summary>
        protected void DoMediaEnded() {
            MediaEnded?.Invoke();
        }

        protected void DoMediaFailed(VideoPlayerError error) {
            MediaFailed?.Invoke(error);
        }

        protected void DoFrameAvailable() {
            FrameAvailable?.Invoke();
        }
    }
}
