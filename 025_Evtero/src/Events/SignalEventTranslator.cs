using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Evtero.Events
{
	/// <summary>
	/// Turns a .NET event of an object into signal events: once registered, each time the source
	/// raises the event named by the signal, every listener is sent a SignalEvent (or, with a
	/// value, a SignalEvent&lt;T&gt; carrying the handler's last argument of type T). A source
	/// without such an event is an error in the scene.
	/// </summary>
	public static class SignalEventTranslator
	{
		public static void Register(object source, string signalName, IEventListener[] listeners)
		{
			Subscribe(source, signalName, args => Send(listeners, new SignalEvent(source, signalName)));
		}

		public static void Register<T>(object source, string signalName, IEventListener[] listeners)
		{
			Subscribe(source, signalName, args =>
			{
				T value = default;
				for (int i = args.Length - 1; i >= 0; i--)
				{
					if (args[i] is T typed)
					{
						value = typed;
						break;
					}
				}
				Send(listeners, new SignalEvent<T>(source, signalName, value));
			});
		}

		private static void Send(IEventListener[] listeners, Event e)
		{
			for (int i = 0; i < listeners.Length; i++)
				listeners[i]?.SendEvent(e);
		}

		/// <summary>
		/// Adds a handler of the event's own delegate type that hands its arguments to raised.
		/// </summary>
		private static void Subscribe(object source, string signalName, Action<object[]> raised)
		{
			EventInfo eventInfo = source.GetType().GetEvent(signalName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?? throw new ArgumentException($"{source.GetType().Name} has no event {signalName}");
			MethodInfo invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
			ParameterExpression[] parameters = Array.ConvertAll(invoke.GetParameters(), p => Expression.Parameter(p.ParameterType, p.Name));
			Expression arguments = Expression.NewArrayInit(typeof(object), Array.ConvertAll(parameters, p => (Expression)Expression.Convert(p, typeof(object))));
			Expression call = Expression.Invoke(Expression.Constant(raised), arguments);
			Delegate handler = Expression.Lambda(eventInfo.EventHandlerType, call, parameters).Compile();
			eventInfo.AddEventHandler(source, handler);
		}
	}
}
