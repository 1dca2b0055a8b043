/*
 * Builds a signal rule from the context's source and name.
 */
using Evtero.Rules;
using Evtero.Utils;
using Evtero.Scene.Builders.V2;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// Создает правила сигналов
	/// </summary>
	public class SignalRuleCreator : IGenericFunctions<SignalRuleContext, IRule>
	{
		public IRule Function(SignalRuleContext context)
		{
			return new SignalRule(context.SignalSource, context.SignalName);
		}

		public IRule Function<T>(SignalRuleContext context)
		{
			// The typed rule converts the first entry of Params to T, so Params must hold at least
			// one element.
			return new SignalRule<T>(context.SignalSource, context.SignalName,
				ResourceConverter.Convert<T>(context.Params[0]));
		}
	}
}
