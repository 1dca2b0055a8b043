/*
 * Builds and owns the Android implementations of the platform services for a game activity. The
 * constructor creates the main-thread environment, the game view and the clipboard, and makes the
 * view the activity content; most other services are created in OnContextReady once the view
 * reports its GL context, and the initialize callback runs after all of them. Until then those
 * service properties return null. Dispose releases the graphics device through the game view, then
 * the remaining devices on the main thread, and finally detaches and disposes the view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Evtero.Audio;
using Evtero.Device;
using Evtero.Exceptions;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Input;
using Evtero.Internal.OpenGL;
using Evtero.Media;
using Evtero.Platform.Android.Device;
using Evtero.Platform.Android.Input;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Storage;
using Evtero.Threading;
using Evtero.Utils;
using Evtero.Video;
using System;
using ActivityState = Evtero.Platform.Android.ActivityState;

namespace Evtero.Platform.Android {
	public sealed class Platform : Disposable, IPlatform {
		private readonly AndroidPlatformOptions _platformOptions;
		private readonly IThreadEnvironment _mainThreadEnvironment;
		private readonly AndroidView _gameView;
		private readonly Action _initializeCallback;
		private readonly AndroidActivity _activity;
		private readonly IClipBoard _clipBoard;
		private IDeviceInfo _deviceInfo;
		private IProgramFactory _programFactory;
		private AbstractSoftInput _softInput;
		private AndroidVideoPlayerProvider _videoPlayerProvider;
		private IVideoPlayerDataSourceProvider _videoPlayerDataSourceProvider;
		private IVideoDecoderProvider _videoDecoderProvider;
		private IVibrationDevice _vibrationDevice;
		private AbstractInclinometer _inclinometer;
		private AndroidAccelerometr _accelerometer;
		private IFileSystem _fileSystem;
		private AbstractTouchPanel _touchPanel;
		private Keyboard _keyboard;
		private IAudioDevice _audioDevice;
		private IGraphicsDevice _device;
		private IImageProvider _imageProvider;

		public Platform (AndroidActivity activity, AndroidPlatformOptions options, Action initializeCallBack) {
			_platformOptions = options;
			_initializeCallback = initializeCallBack;
			_activity = activity;
			_mainThreadEnvironment = new MainThreadEnvironment();
			_gameView = new AndroidView(_mainThreadEnvironment, _activity, options);
			// The handler unsubscribes itself on its first run, so the services are created only
			// once even if the view raises ContextReady again.
			_gameView.ContextReady += OnContextReady;
			var clipboardManager =
				(ClipboardManager) _activity.GetSystemService(Context.ClipboardService);
			_clipBoard = new AndroidClipBoard(clipboardManager);
			_activity.SetContentView(_gameView);
		}

		private void OnContextReady () {
			_gameView.ContextReady -= OnContextReady;
			var activityManager = (ActivityManager) _activity.GetSystemService(Context.ActivityService);
			_deviceInfo = new DeviceInfo(activityManager);
			// Shader sources come from the options when set, otherwise from embedded resources of
			// this assembly under the ShaderSource.GLSL prefix.
			var resourceSource = _platformOptions.ShaderResourceSource ?? EmbeddedResource
				.CreateAssemblyResource(GetType().Assembly, "ShaderSource.GLSL");
			_programFactory =
				new OpenGlProgramFactory(new ShaderSourceProvider(resourceSource));
			// Soft input and the hardware keyboard share the same option for asynchronous key
			// processing.
			_softInput = new SoftInput(_activity, _gameView, _platformOptions.ProcessKeyPressesAsynchronously);
			_keyboard = new Keyboard(_activity, _gameView, _platformOptions.ProcessKeyPressesAsynchronously);
			var audioManager = (global::Android.Media.AudioManager) _activity.GetSystemService(Context.AudioService);
			_audioDevice = new AndroidAudioDevice(_activity, audioManager);
			var sensorManager = (global::Android.Hardware.SensorManager) _activity.GetSystemService(Context.SensorService);
			_inclinometer = new AndroidInclinometer(sensorManager, _gameView);
			_accelerometer = new AndroidAccelerometr(sensorManager);
			var vibrator = (Vibrator) _activity.GetSystemService(Context.VibratorService);
			_vibrationDevice = new AndroidVibrationDevice(vibrator);
			_fileSystem = new FileSystem(_activity, _platformOptions.DensitySpecificResourcesFolderPath);
			// The touch panel is bound to the game thread environment rather than the main one.
			_touchPanel = new AndroidTouchPanel(_gameView.GameThreadEnvironment);
			// One bandwidth meter, seeded with the default initial bitrate estimate, is built here
			// and passed to the video data source provider.
			var bandwidthMeter = new DefaultBandwidthMeter.Builder( _activity )
				.SetInitialBitrateEstimate(VideoDataSourceDescription.DefaultInitialBitrate)
				.Build();
			_videoPlayerProvider = new AndroidVideoPlayerProvider(this);
			_videoPlayerDataSourceProvider = new AndroidVideoPlayerDataSourceProvider(this, bandwidthMeter);
			_videoDecoderProvider = new AndroidVideoDecoderProvider(5120);
			// Capabilities are filtered before the graphics device exists because the
			// device-specific provider receives them at construction.
			var capabilities = ProcessCapabilities(_platformOptions.UseCapabilities);
			_device = new OpenGlGraphicsDevice(_gameView, new OpenGlDeviceSpecificProviderExt(_deviceInfo, _gameView.OpenGLContextClientVersion, capabilities));
			// The conversion table maps BGR to RGB and BGRA to RGBA in every case, and ARGB to
			// RGBA only when the device reports no ARGB support; it is built after the device
			// because that check queries it.
			var table = new ImageConversionTable();
			table.SetInOutFormat(SurfaceFormat.Bgr, SurfaceFormat.Rgb);
			table.SetInOutFormat(SurfaceFormat.Bgra, SurfaceFormat.Rgba);
			if (!_device.CheckFormatSupport(SurfaceFormat.Argb)) {
				table.SetInOutFormat(SurfaceFormat.Argb, SurfaceFormat.Rgba);
			}
			_imageProvider = new AndroidImageProvider(_device, table);
			// The callback runs last so that every property it might read is already set.
			_initializeCallback?.Invoke();
		}

		/// <summary>
		/// Always clears DebugLabel, clears Vao when the GL context client version is 2, and clears
		/// InvalidateFramebuffer for one manufacturer and model pair compared case-insensitively;
		/// for example, a request of DebugLabel and Vao on a version 2 context comes back with
		/// neither.
		/// </summary>
		private GraphicsDeviceCapabilities ProcessCapabilities( GraphicsDeviceCapabilities capabilities ) {
			capabilities &= ~GraphicsDeviceCapabilities.DebugLabel;
			if ( _gameView.OpenGLContextClientVersion == 2 ) {
				capabilities &= ~GraphicsDeviceCapabilities.Vao;
			}
			var manufacturer = Build.Manufacturer;
			var model = Build.Model;
			if ( string.Compare( "motorola", manufacturer, StringComparison.OrdinalIgnoreCase ) == 0 &&
			     string.Compare( "Nexus 6", model, StringComparison.OrdinalIgnoreCase) == 0) {
				capabilities &= ~GraphicsDeviceCapabilities.InvalidateFramebuffer;
			}
			return capabilities;
		}

		public AndroidView AndroidView => _gameView;

		public IDeviceInfo DeviceInfo => _deviceInfo;

		public PlatformOptions Options => _platformOptions;

		public AndroidActivity Activity => _activity;

		public IGameView GameView => _gameView;

		public IProgramFactory ProgramFactory => _programFactory;

		public IGraphicsDevice GraphicsDevice => _device;

		public IFileSystem FileSystem => _fileSystem;

		/// <summary>
		/// Matches exact interface types only, so a derived or other type gets null.
		/// </summary>
		public object GetMediaProvider(Type type) {
			if (type == typeof(IImageProvider)) {
				return _imageProvider;
			}
			if (type == typeof(IVideoDecoderProvider)) {
				return _videoDecoderProvider;
			}
			if ( type == typeof(IVideoPlayerProvider) ) {
				return _videoPlayerProvider;
			}
			if (type == typeof(IVideoPlayerDataSourceProvider)) {
				return _videoPlayerDataSourceProvider;
			}
			return null;
		}

		public IClipBoard ClipBoard => _clipBoard;

		public IThreadEnvironment MainThreadEnvironment => _mainThreadEnvironment;

		public IThreadEnvironment GameThreadEnvironment => _gameView.GameThreadEnvironment;

		public IThreadEnvironment LoadingThreadEnvironment => _gameView.LoadingThreadEnvironment;

		public ITouchPanel TouchPanel => _touchPanel;

		public IKeyboard Keyboard => _keyboard;

		public ISoftInput SoftInput => _softInput;

		public IAudioDevice AudioDevice => _audioDevice;

		public IVibrationDevice VibrationDevice => _vibrationDevice;

		public IInclinometer Inclinometer => _inclinometer;

		public IAccelerometer Accelerometer => _accelerometer;

		protected override async void Dispose( bool disposing ) {
			if (disposing) {
				// When pause and resume are asynchronous the device is disposed after switching to
				// the game view context; otherwise the view disposes it on its render thread.
				if ( _platformOptions.ProcessPauseResumeAsynchronously ) {
					await SwitchContext.To(_gameView);
					_device?.Dispose();
				} else {
					_gameView.DisposeInRenderThread(_device);
				}
				// The remaining devices and the view are disposed after switching to the main
				// thread environment, and the view is removed from its parent before being
				// disposed.
				await Evtero.Threading.SwitchContext.To(_mainThreadEnvironment);
				_audioDevice?.Dispose();
				_fileSystem?.Dispose();
				_touchPanel?.Dispose();
				_keyboard?.Dispose();
				_softInput?.Dispose();
				_inclinometer?.Dispose();
				_accelerometer?.Dispose();
				((global::Android.Views.ViewGroup)_gameView.Parent).RemoveView(_gameView);
				_gameView.Dispose();
			}
		}
	}
}
