/*
 * Carries Android lifecycle signals as two public event sources: one for new intents and one for
 * activity creation with its saved bundle. Disposal ends token-bound subscriptions and then
 * disposes both sources.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using System.Diagnostics;
using System.Threading;
using Core.Events;
using Slots.Common;
using Activity = Android.App.Activity;

namespace Slots.Android
{
	public class AndroidEventAggregator : EventAggregatorBase
	{
		private readonly CancellationTokenSource _logToken;
		public readonly HistoricalEventSource<Intent> OnNewIntent = new HistoricalEventSource<Intent>();
		public readonly EventSource<Tuple<Activity, Bundle>> OnCreate = new EventSource<Tuple<Activity, Bundle>>();

		public AndroidEventAggregator()
		{
			_logToken = new CancellationTokenSource();
		}

		/// <summary>
		/// Calls to this method are compiled only when DEV_BUILD is defined, and both subscriptions
		/// are tied to _logToken so that Dispose ends them.
		/// </summary>
		[Conditional("DEV_BUILD")]
		private void SetupLogging()
		{
			OnCreate.SubscribeWithCancellation((_) => { }, _logToken.Token);
			OnNewIntent.SubscribeWithCancellation((_) => { }, _logToken.Token);
		}

		public override void Dispose()
		{
			// Cancelling first ends the token-bound subscriptions before the sources themselves
			// are disposed.
			_logToken.Cancel();
			OnNewIntent.Dispose();
			OnCreate.Dispose();
		}
	}
}
