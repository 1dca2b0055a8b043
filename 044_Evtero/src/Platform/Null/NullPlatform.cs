/*
 * Assembles a platform with no real hardware behind it: each service is a null implementation,
 * built once in the constructor and exposed through the IPlatform properties. Construction
 * installs a ThreadSyncContext as the current thread's SynchronizationContext, and the game view
 * drains that same context every frame. The platform must therefore be created on the thread that
 * runs the game view, and NullApplication does both on one thread. Dispose releases the services
 * it owns and removes the context again.
 */
using Evtero.Threading;
using System.Threading;
using Evtero.Graphics;
using Evtero.Graphics.NullGraphics;
using System;
using Evtero.Utils;
using Evtero.Platform.Null.Input;
using Evtero.Device;
using Evtero.Storage;
using Evtero.Audio;
using Evtero.Audio.NullAudio;
using Evtero.Device.NullDevice;
using Evtero.Media;
using Evtero.Media.NullMedia;

namespace Evtero.Platform.Null {
    public class NullPlatform : Disposable, IPlatform {
        private readonly PlatformOptions _options;
        private readonly MainThreadEnvironment _mainThreadEnvironment;
        private readonly NullDeviceInfo _deviceInfo;
        private readonly NullGameView _gameView;
        private readonly NullGraphicsDevice _graphicsDevice;
        private readonly NullProgramFactory _programFactory;
        private readonly NullAudioDevice _audioDevice;
        private readonly NullTouchPanel _touchPanel;
        private readonly NullKeyboard _keyboard;
        private readonly NullSoftInput _softInput;
        private readonly NullFileSystem _fileSystem;
        private readonly NullVibrationDevice _vibrationDevice;
        private readonly NullInclinometer _inclinometer;
        private readonly NullAccelerometer _accelerometer;
        private readonly IImageProvider _imageProvider;
        private readonly IVideoDecoderProvider _videoDecoderProvider;

        public NullPlatform(NullPlatformOptions options) {
            _options = options;
            var gameSynchronization = new ThreadSyncContext(options.CreateNewSyncContextOnCopy);
            // Continuations posted on this thread, such as those after an await, queue here until
            // NullGameView.Run processes them.
            SynchronizationContext.SetSynchronizationContext(gameSynchronization);
            _mainThreadEnvironment = new MainThreadEnvironment();
            _deviceInfo = new NullDeviceInfo();
            _programFactory = new NullProgramFactory();
            // The game view is built before the graphics device and the inclinometer because both
            // take it.
            _gameView = new NullGameView(gameSynchronization, options.DisplayMode.Width, options.DisplayMode.Height);
            _graphicsDevice = new NullGraphicsDevice(_gameView);
            _audioDevice = new NullAudioDevice();
            _touchPanel = new NullTouchPanel();
            _keyboard = new NullKeyboard();
            _softInput = new NullSoftInput();
            _fileSystem = new NullFileSystem(options);
            _vibrationDevice = new NullVibrationDevice();
            _inclinometer = new NullInclinometer(_gameView);
            _accelerometer = new NullAccelerometer();
            _imageProvider = new NullImageProvider();
            _videoDecoderProvider = new NullVideoDecoderProvider();
        }

        public IDeviceInfo DeviceInfo => _deviceInfo;

        public PlatformOptions Options => _options;

        public IGraphicsDevice GraphicsDevice => _graphicsDevice;

        public IProgramFactory ProgramFactory => _programFactory;

        public IGameView GameView => _gameView;

        public IAudioDevice AudioDevice => _audioDevice;

        public Evtero.Input.ITouchPanel TouchPanel => _touchPanel;

        public Evtero.Input.IKeyboard Keyboard => _keyboard;

        public Evtero.Input.ISoftInput SoftInput => _softInput;

        /// <summary>
        /// No clipboard exists here, so callers get null.
        /// </summary>
        public Evtero.Input.IClipBoard ClipBoard => null;

        public Threading.IThreadEnvironment MainThreadEnvironment => _mainThreadEnvironment;

        /// <summary>
        /// Game and loading environments both come from the game view, which returns the same
        /// object for each.
        /// </summary>
        public Threading.IThreadEnvironment GameThreadEnvironment => _gameView.GameThreadEnvironment;

        public Threading.IThreadEnvironment LoadingThreadEnvironment => _gameView.LoadingThreadEnvironment;

        public IFileSystem FileSystem => _fileSystem;

        public IVibrationDevice VibrationDevice => _vibrationDevice;

        public IInclinometer Inclinometer => _inclinometer;

        public IAccelerometer Accelerometer => _accelerometer;

        /// <summary>
        /// Only image and video decoder lookups are answered, with providers that decode nothing.
        /// Every other type gets null, so DefaultMediaProviders falls back to its own defaults for
        /// audio, video players, data sources and fonts.
        /// </summary>
        public object GetMediaProvider(Type type) {
            if (type == typeof(IImageProvider)) {
                return _imageProvider;
            }
            if (type == typeof(IVideoDecoderProvider)) {
                return _videoDecoderProvider;
            }
            return null;
        }

        protected override void Dispose(bool disposing) {
            // The game view is disposed after the graphics device and file system, which ends its
            // loop if it is still running.
            _graphicsDevice.Dispose();
            _touchPanel.Dispose();
            _keyboard.Dispose();
            _audioDevice.Dispose();
            _fileSystem.Dispose();
            _gameView.Dispose();
            _inclinometer.Dispose();
            // Clears the context installed by the constructor; this affects whichever thread calls
            // Dispose.
            SynchronizationContext.SetSynchronizationContext(null);
        }
    }
}
