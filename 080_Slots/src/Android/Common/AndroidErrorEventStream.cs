using Slots.Common.Analytics.EventStreaming;

namespace Slots.Android.Common
{
    public class AndroidErrorEventStream : ApplicationErrorsEventStreamBase
    {
        public AndroidErrorEventStream(IEventStream eventStream) : base(eventStream)
        {
        }

        /// <summary>
        /// Reports a failure to open the store page under the Android rate-page error type.
        /// </summary>
        public void OpenRatePageError(string error, object ex)
        {
            ApplicationErrorsTracking(ApplicationErrorsEventType.AndroidOpenRate.ToString(), error, ex);
        }
    }
}
