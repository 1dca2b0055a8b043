/*
 * Attaches a fixed event name to a class; obsolete in favour of the event_type of
 * IMetronomeEventV2.
 */
using System;

namespace Melretix.Metronome.Abstractions.Attributes
{
	[Obsolete("This class is obsolete and will be removed due to event naming conventions change. Use IMetronomeEventV2's event_type instead.")]
	[AttributeUsage(AttributeTargets.Class)]
	public class EventNameAttribute : Attribute
	{
		public EventNameAttribute(string eventName)
		{
			EventName = eventName;
		}

		public string EventName { get; }
	}
}
