/*
 * Turns Android connectivity broadcasts into a ConnectionTypeChangedEvent on the event aggregator.
 * MainActivity registers it after the game initializes and unregisters it on destroy.
 */
using Android.Content;
using Android.Net;
using Slots.Common;
using Slots.Common.Events;

namespace BrivaRix.Android.BroadcastReceivers
{
    public class NetworkConnectionTypeBroadcastReceiver : BroadcastReceiver
    {
        private readonly IEventAggregator _eventAggregator;

        public NetworkConnectionTypeBroadcastReceiver(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != ConnectivityManager.ConnectivityAction)
            {
                return;
            }

            // The null-conditional skips sending when no aggregator was supplied.
            _eventAggregator?.SendMessageAsync<ConnectionTypeChangedEvent>();
        }
    }
}
