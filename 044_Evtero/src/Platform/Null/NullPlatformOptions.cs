/*
 * CurrentDirectory roots NullFileSystem, and the width and height of DisplayMode size the
 * NullGameView's render target.
 */
namespace Evtero.Platform.Null {
    public class NullPlatformOptions : PlatformOptions {
        public string CurrentDirectory;
        public DisplayMode DisplayMode;

        public NullPlatformOptions() {
            this.CurrentDirectory = string.Empty;
        }
    }
}
