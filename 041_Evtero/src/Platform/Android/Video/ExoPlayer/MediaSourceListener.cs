/*
 * Implements ExoPlayer's media source event listener only to record the track format carried by
 * each completed load. Every other callback ignores its arguments, so load start, cancel and error
 * details are dropped. The format is exposed as a public field for other code to read.
 */
using Java.IO;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
namespace Evtero.Platform.Android.Video.ExoPlayer
{
	public class MediaSourceListener : Java.Lang.Object, IMediaSourceEventListener
	{
		/// <summary>
		/// Null until a load completes, and then overwritten by each later completed load,
		/// including any whose track format is null.
		/// </summary>
		public Format TrackFormat;

		public void OnDownstreamFormatChanged(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerMediaLoadData mediaLoadData)
		{
			return;
		}

		public void OnLoadCanceled(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData)
		{
		}

		public void OnLoadCompleted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData)
		{
			// The format comes from the load data of the completed load, not from the load event
			// info.
			this.TrackFormat = mediaLoadData.TrackFormat;
		}

		public void OnLoadError(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData, IOException error, bool wasCanceled)
		{
		}

		public void OnLoadStarted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerLoadEventInfo loadEventInfo, MediaSourceEventListenerMediaLoadData mediaLoadData)
		{
		}

		public void OnMediaPeriodCreated(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId)
		{
		}

		public void OnMediaPeriodReleased(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId)
		{
		}

		public void OnReadingStarted(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId)
		{
		}

		public void OnUpstreamDiscarded(int windowIndex, MediaSourceMediaPeriodId mediaPeriodId, MediaSourceEventListenerMediaLoadData mediaLoadData)
		{
			return;
		}
	}
}
