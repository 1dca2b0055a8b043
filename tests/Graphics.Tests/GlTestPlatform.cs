/*
 * Builds an IPlatform for the tests around a real GL context. The EGL context is made first, so
 * the game view's framebuffer and the OpenGL graphics device are created against it. The program
 * factory reads the GLSL sources embedded in the engine assembly. Device info and audio are null
 * implementations, and input, storage and sensors return null. Dispose releases the GL-using
 * objects before destroying the EGL context.
 */
using System;
using Evtero.Audio;
using Evtero.Audio.NullAudio;
using Evtero.Device;
using Evtero.Device.NullDevice;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Internal.OpenGL;
using Evtero.Platform;
using Evtero.Storage;
using Evtero.Threading;
using Evtero.Utils;

namespace Graphics.Tests
{
    /// <summary>
    /// A platform whose graphics are the engine's OpenGL device on the test's GL context, with
    /// the program sources embedded as the platform embeds them; the other devices are the
    /// engine's null ones.
    /// </summary>
    internal sealed class GlTestPlatform : IPlatform
    {
        private readonly EglContext _egl;
        private readonly GlTestGameView _gameView;
        private readonly OpenGlGraphicsDevice _graphicsDevice;
        private readonly OpenGlProgramFactory _programFactory;
        private readonly NullDeviceInfo _deviceInfo = new NullDeviceInfo();
        private readonly NullAudioDevice _audioDevice = new NullAudioDevice();
        private readonly MainThreadEnvironment _mainThreadEnvironment = new MainThreadEnvironment();

        public GlTestPlatform(int width, int height)
        {
            // The context must be current before GlTestGameView makes its GL calls.
            _egl = new EglContext();
            _gameView = new GlTestGameView(width, height);
            Options = new PlatformOptions();
            // These capabilities are declared to the device here, not queried from the context.
            var capabilities = GraphicsDeviceCapabilities.MapBufferRange | GraphicsDeviceCapabilities.Instancing
                | GraphicsDeviceCapabilities.Vao | GraphicsDeviceCapabilities.BlendMinMax;
            _graphicsDevice = new OpenGlGraphicsDevice(_gameView, new OpenGlDeviceSpecificProviderExt(_deviceInfo, 2, capabilities));
            // The program sources the engine assembly carries, as the platforms load them.
            _programFactory = new OpenGlProgramFactory(new ShaderSourceProvider(
                EmbeddedResource.CreateAssemblyResource(typeof(OpenGlProgramFactory).Assembly, "ShaderSource.GLSL")));
        }

        public GlTestGameView View => _gameView;

        public IDeviceInfo DeviceInfo => _deviceInfo;
        public PlatformOptions Options { get; }
        public IGraphicsDevice GraphicsDevice => _graphicsDevice;
        public IProgramFactory ProgramFactory => _programFactory;
        public IGameView GameView => _gameView;
        public IAudioDevice AudioDevice => _audioDevice;
        /// <summary>
        /// Input, clipboard, file system and sensors are absent, so game code that reaches them
        /// gets null.
        /// </summary>
        public ITouchPanel TouchPanel => null;
        public IKeyboard Keyboard => null;
        public ISoftInput SoftInput => null;
        public IClipBoard ClipBoard => null;
        public IThreadEnvironment MainThreadEnvironment => _mainThreadEnvironment;
        public IThreadEnvironment GameThreadEnvironment => _gameView.GameThreadEnvironment;
        public IThreadEnvironment LoadingThreadEnvironment => _gameView.LoadingThreadEnvironment;
        public IFileSystem FileSystem => null;
        public IVibrationDevice VibrationDevice => null;
        public IInclinometer Inclinometer => null;
        public IAccelerometer Accelerometer => null;

        public object GetMediaProvider(Type type) => null;

        /// <summary>
        /// The device and the view delete GL objects, so they go before the EGL context is
        /// destroyed.
        /// </summary>
        public void Dispose()
        {
            _graphicsDevice.Dispose();
            _gameView.Dispose();
            _audioDevice.Dispose();
            _egl.Dispose();
        }
    }
}
