/*
 * Hands out asset data sources that share one file storage, holding its own storage reference
 * while each source adds another.
 */
using Com.Google.Android.Exoplayer2.Upstream;

using Evtero.Storage;
using Evtero.Utils;

namespace Evtero.Platform.Android.Video.ExoPlayer
{
	internal class ExoPlayerAssetDataSourceFactory : Java.Lang.Object, IDataSourceFactory
	{
		private readonly IFileStorage _assetStorage;

		public ExoPlayerAssetDataSourceFactory(IFileStorage assetStorage)
		{
			_assetStorage = assetStorage;
			_assetStorage.AddReference();
		}

		public IDataSource CreateDataSource()
		{
			return new ExoPlayerAssetDataSource(_assetStorage);
		}

		protected override void Dispose(bool disposing)
		{
			// Releases only the factory's own reference, since each source created here releases
			// its own.
			_assetStorage.Release();
			base.Dispose(disposing);
		}
	}
}
