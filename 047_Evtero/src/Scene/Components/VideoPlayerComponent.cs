    /*
     * Wraps a video player obtained from a provider and feeds it a data source built from a stored
     * source description. Initialize initializes the player, then requests a data source for the
     * current description and hands it to the player. Setting SourceDescription before
     * initialization only stores it for Initialize to use. Once the player is initialized, setting
     * it stops playback, disposes the old source and binds a freshly built one. The component owns
     * each data source it requests: Deinitialize and Dispose both release the current one.
     */
    using Evtero.Media;
    using Evtero.Renderers;
    using Evtero.Video;

    namespace Evtero.Scene.Components
    {
        public class VideoPlayerComponent : Disposable
        {
            #region Fields

            /// <summary>
            /// Builds a new data source from the description on every bind or rebind.
            /// </summary>
            private readonly IVideoPlayerDataSourceProvider _dataSourceProvider;

            private VideoDataSourceDescription _sourceDescription;
            private VideoPlayerDataSource _playerDataSource;

            public readonly IVideoPlayer Player;

            #endregion

            #region Constructors

            public VideoPlayerComponent(IVideoPlayerProvider provider, IVideoPlayerDataSourceProvider dataSourceProvider, Size frameBounds)
            {
                _dataSourceProvider = dataSourceProvider;
                // The player is created once here and lives until Dispose; its frame bounds are
                // fixed at construction.
                this.Player = provider.GetVideoPlayer();
                this.Player.FrameBounds = frameBounds;
            }

            #endregion

            #region Properties

            public VideoDataSourceDescription SourceDescription
            {
                get => _sourceDescription;
                set
                {
                    _sourceDescription = value;

                    // if the player has been initialized
                    if (this.Player.IsInitialized)
                    {
                        // Playback is stopped before the old source is disposed, so the player is
                        // not reading from a released source.
                        this.Player.Stop();
                        _playerDataSource?.Dispose();
                        _playerDataSource = _dataSourceProvider.GetDataSource(ref _sourceDescription);
                        this.Player.TryUpdateDataSource(_playerDataSource);
                    }
                }
            }

            #endregion
            
            #region Methods

            public void Initialize()
            {
                this.Player.Initialize();

                // binds the player with the source description
                _playerDataSource = _dataSourceProvider.GetDataSource(ref _sourceDescription);
                this.Player.TryUpdateDataSource(_playerDataSource);
            }

            public void Deinitialize()
            {
                this.Player.Stop();
                this.Player.Deinitialize();
                // The field is cleared, so neither a later SourceDescription change nor Dispose
                // releases the source again.
                _playerDataSource?.Dispose();
                _playerDataSource = null;
            }

            public void CalculateRenderSize(VideoPlayerFrame frame, out Size size)
            {
                var scale = Vector2D.Zero;
                // A zero resolution skips scaling, so the scale stays zero and the result is 0 by
                // 0.
                if (!Size.IsValueZero(ref frame.Resolution))
                {
                    scale = Stretch.CalculateScale(StretchMode.Resize, StretchDirection.Both,
                        in frame.Bounds, in frame.Resolution);
                }

                // Each dimension is resolution times scale, truncated toward zero; e.g. width 1920
                // with scale.X 0.5 gives 960, and a product of 959.9 gives 959.
                size.Width = (int)(frame.Resolution.Width * scale.X);
                size.Height = (int)(frame.Resolution.Height * scale.Y);
            }

            protected override void Dispose(bool disposing)
            {
                // Managed members are released only on an explicit dispose, not from a finalizer
                // path.
                if (disposing)
                {
                    // The player is disposed first, then any data source that Deinitialize has not
                    // already released.
                    this.Player.Dispose();
                    _playerDataSource?.Dispose();
                    _playerDataSource = null;
                }
            }

            #endregion
        }
    }
