/*
 * Turns each reminder that failed to schedule into a local_notification_error event on the event
 * stream, carrying the message and the exception as text.
 */
using System;
using EventStreaming;
using Slots.Common.Analytics.EventStreaming;

namespace Slots.Common.Notifications.Analytics
{
	/// <summary>
	/// Writes each reminder that could not be scheduled to the event stream.
	/// </summary>
	public class LocalNotificationErrorEventStream : ILocalNotificationErrorEventStream
	{
		private readonly IEventStream _eventStream;

		public LocalNotificationErrorEventStream(IEventStream eventStream)
		{
			_eventStream = eventStream;
		}

		public void ScheduleLocalNotificationError(string message, Exception exception)
		{
			// A null exception leaves the exception field null. Otherwise ToString gives its type,
			// message and stack trace.
			_eventStream.Write(new LocalNotificationErrorEvent(message, exception?.ToString()));
		}

		/// <summary>
		/// The public fields form the event's payload, and the base constructor receives the event
		/// name.
		/// </summary>
		private sealed class LocalNotificationErrorEvent : ESEventBase
		{
			public readonly string message;
			public readonly string exception;

			public LocalNotificationErrorEvent(string message, string exception)
				: base("local_notification_error")
			{
				this.message = message;
				this.exception = exception;
			}
		}
	}
}
