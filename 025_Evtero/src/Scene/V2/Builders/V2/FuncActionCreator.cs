using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.Builders.V2;
using Evtero.Utils;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// What a method action is made from: the object, its registered method, the values from the
	/// resource and whether the call comes at the action's end.
	/// </summary>
	public readonly struct FuncActionContext
	{
		public readonly IReflectComponent Instance;
		public readonly IMethodHolder Holder;
		public readonly object[] Parameters;
		public readonly bool DoMethodOnEnd;

		public FuncActionContext(IReflectComponent instance, IMethodHolder holder, object[] parameters, bool doMethodOnEnd)
		{
			Instance = instance;
			Holder = holder;
			Parameters = parameters;
			DoMethodOnEnd = doMethodOnEnd;
		}
	}

	/// <summary>
	/// Makes the interval action that calls a registered method, with its one value converted to
	/// the method's parameter type.
	/// </summary>
	public class FuncActionCreator : IGenericFunctions<FuncActionContext, AbstractIntervalAction>
	{
		public AbstractIntervalAction Function(FuncActionContext context)
		{
			IReflectComponent instance = context.Instance;
			IMethodHolder holder = context.Holder;
			return new FuncIntervalAction(() => holder.Invoke(instance), context.DoMethodOnEnd);
		}

		public AbstractIntervalAction Function<T>(FuncActionContext context)
		{
			IReflectComponent instance = context.Instance;
			var holder = (IMethodHolder<T>)context.Holder;
			T param = ResourceConverter.Convert<T>(context.Parameters[0]);
			return new FuncIntervalAction(() => holder.Invoke(instance, param), context.DoMethodOnEnd);
		}
	}
}
