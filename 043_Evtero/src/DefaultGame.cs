/*
 * Builds a game that registers the default resource provider and then creates a content manager
 * over the platform's asset storage. The seed falls back to the tick count, and disposal releases
 * the content manager before the base class.
 */
using Evtero.Media;
using Evtero.Content;
using Evtero.Platform;
using Evtero.Storage;

namespace Evtero
{
	public class DefaultGame : Game
	{
		public readonly ContentManager ContentManager;

		public DefaultGame(IPlatform platform, int seed)
			: base(platform, seed)
		{
			MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
			ContentManager = new ContentManager(this, platform.FileSystem.CreateAssetStorage(""));
		}

		public DefaultGame(IPlatform platform)
			: this(platform, System.Environment.TickCount)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				ContentManager.Dispose();

			base.Dispose(disposing);
		}
	}
}
