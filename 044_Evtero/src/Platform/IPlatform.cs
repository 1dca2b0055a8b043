/*
 * Declares what a host platform must supply as one disposable object: device info, options,
 * graphics, audio, touch, keyboard, soft input, clipboard, file system and sensors. It also gives
 * three thread environments (main, game and loading) and a lookup that returns a media provider
 * for a requested type.
 */
using System;

using Evtero.Audio;
using Evtero.Device;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Storage;
using Evtero.Threading;

namespace Evtero.Platform
{
    public interface IPlatform : IDisposable
    {
        IDeviceInfo DeviceInfo { get; }
        PlatformOptions Options { get; }
        IGraphicsDevice GraphicsDevice { get; }
        IProgramFactory ProgramFactory { get; }
        IGameView GameView { get; }
        IAudioDevice AudioDevice { get; }
        ITouchPanel TouchPanel { get; }
        IKeyboard Keyboard { get; }
        ISoftInput SoftInput { get; }
        IClipBoard ClipBoard { get; }
        IThreadEnvironment MainThreadEnvironment { get; }
        IThreadEnvironment GameThreadEnvironment { get; }
        IThreadEnvironment LoadingThreadEnvironment { get; }
        IFileSystem FileSystem { get; }
        IVibrationDevice VibrationDevice { get; }
        IInclinometer Inclinometer { get; }
        IAccelerometer Accelerometer { get; }
        Object GetMediaProvider(Type type);
    }
}
