/*
 * Registers one listener with SignalEventTranslator for a named signal from a given source. The
 * context struct carries the name, source and listener. The generic overload selects the typed
 * registration, and both overloads return Unit.Nothing only to fit the IGenericFunctions shape.
 */
using Evtero.Events;
using Evtero.Utils;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// Контекст подписки получателя на событие сигнала
	/// </summary>
	internal struct SignalEventContext
	{
		public readonly string SignalName;
		public readonly object SignalSource;
		public readonly IEventListener EventListener;

		public SignalEventContext(string signalName, object signalSource, IEventListener eventListener)
		{
			SignalName = signalName;
			SignalSource = signalSource;
			EventListener = eventListener;
		}
	}

	/// <summary>
	/// Отвечает за регистрацию слушателей событий сигналов
	/// </summary>
	internal class SignalEventSubscriber : IGenericFunctions<SignalEventContext, Unit>
	{
		public Unit Function(SignalEventContext context)
		{
			// The single listener is wrapped in a one-element array for registration.
			SignalEventTranslator.Register(context.SignalSource, context.SignalName, new IEventListener[] { context.EventListener });
			return Unit.Nothing;
		}

		public Unit Function<T>(SignalEventContext context)
		{
			SignalEventTranslator.Register<T>(context.SignalSource, context.SignalName, new IEventListener[] { context.EventListener });
			return Unit.Nothing;
		}
	}
}
