/*
 * Holds Android-specific platform settings; the constructor sets OpenGL ES version 2, no window
 * title and three skipped startup frames, and other fields keep their defaults.
 */
namespace Evtero.Platform.Android {
	public class AndroidPlatformOptions : PlatformOptions {
		public AndroidPlatformOptions() {
			OpenGlEsVersion = 2;
			WindowTitle         = false;
			SkipStartupFrames   = 3;
		}

		public int OpenGlEsVersion;
		public bool WindowTitle;
		public int  SkipStartupFrames;
		public bool ProcessKeyPressesAsynchronously;
		public bool ProcessPauseResumeAsynchronously;
		public bool AvoidSystemMarshal;
		public string DensitySpecificResourcesFolderPath;

	}
}
