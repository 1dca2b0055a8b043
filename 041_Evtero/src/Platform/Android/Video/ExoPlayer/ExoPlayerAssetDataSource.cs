/*
 * Serves asset files to ExoPlayer by opening them from the file storage and reading a byte range.
 * Open resolves the range and returns its length, each Read seeks to the tracked position and
 * moves it forward, and Close disposes the stream. The storage gains a reference when the object
 * is created and loses it on dispose.
 */
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Upstream;

using Evtero.Storage;
using Evtero.Utils;

using System;
using System.IO;

namespace Evtero.Platform.Android.Video.ExoPlayer
{
	internal class ExoPlayerAssetDataSource : Java.Lang.Object, IDataSource
	{
		private readonly IFileStorage _assetStorage;
		private global::Android.Net.Uri _uri;
		private Stream _stream;
		private int _readPosition;
		private int _bytesRemaining;

		public ExoPlayerAssetDataSource(IFileStorage assetStorage)
		{
			_assetStorage = assetStorage;
			_assetStorage.AddReference();
		}

		public global::Android.Net.Uri Uri => _uri;

		public long Open(DataSpec dataSpec)
		{
			_stream = _assetStorage.OpenStream(dataSpec.Uri.ToString());
			_uri = dataSpec.Uri;
			int lengths = (int)_stream.Length;

			_readPosition = (int)dataSpec.Position;
			// An unset length means reading to the end: a stream of 1000 bytes opened at position
			// 200 gives 800. The values are cast to int.
			_bytesRemaining = (int)(dataSpec.Length == C.LengthUnset ? (lengths - dataSpec.Position) : dataSpec.Length);

			return _bytesRemaining;
		}

		public void Close()
		{
			_uri = null;
			_stream?.Dispose();
		}

		public int Read(byte[] buffer, int offset, int readLength)
		{
			if (readLength <= 0)
			{
				return 0;
			}

			if (_bytesRemaining <= 0)
			{
				return C.ResultEndOfInput;
			}

			readLength = Math.Min(readLength, _bytesRemaining);

			// Seeking before every read keeps the position correct even if the stream moved
			// between reads.
			_stream.Seek(_readPosition, SeekOrigin.Begin);
			readLength = _stream.Read(buffer, offset, readLength);

			_readPosition += readLength;
			_bytesRemaining -= readLength;

			return readLength;
		}

		protected override void Dispose(bool disposing)
		{
			_assetStorage.Release();
			base.Dispose(disposing);
		}

		public void AddTransferListener(ITransferListener transferListener)
		{
			return;
		}
	}
}
