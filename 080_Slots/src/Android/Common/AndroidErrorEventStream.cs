/*
 * Reports Android feature failures through the base class's error tracking and tags each one with
 * an event type name. Store page failures use the open-rate type; other features pass their own
 * type.
 */
using Slots.Common.Analytics.EventStreaming;

namespace Slots.Android.Common
{
    public class AndroidErrorEventStream : ApplicationErrorsEventStreamBase, IFeaturesErrorsEventStream
    {
        public AndroidErrorEventStream(IEventStream eventStream) : base(eventStream)
        {
        }

        public void OpenRatePageError(string error, object ex)
        {
            ApplicationErrorsTracking(ApplicationErrorsEventType.AndroidOpenRate.ToString(), error, ex);
        }

        /// <summary>
        /// A feature's failure (the browser's, AppsFlyer's) under the feature's type.
        /// </summary>
        public void LogFeatureError(GameErrorsEventType type, string message, object error)
        {
            ApplicationErrorsTracking(type.ToString(), message, error);
        }
    }
}
