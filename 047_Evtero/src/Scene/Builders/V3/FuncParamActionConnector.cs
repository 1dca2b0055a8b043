/*
 * Binds the MethodParamAction wrapped in an IntervalAction to the component and to the method
 * holder at memberIndex, for methods with one or two parameters.
 */
using System.Runtime.CompilerServices;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace Evtero.Scene.Builders.V3
{
    public class FuncParamActionConnector<T> : IConnector
    {
        public void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, uint memberIndex)
        {
            // The cast to IntervalAction is checked and throws on mismatch, but Unsafe.As on the
            // inner action and the holder is not, so their types must already match T.
            var typeAction = Unsafe.As<MethodParamAction<T>>(((IntervalAction) action).Action);
            typeAction.Holder = Unsafe.As<IMethodHolder<T>>(reflectInfo.MethodHolder[memberIndex]);
            typeAction.Instance = component;
        }
    }

    public class FuncParamActionConnector<T1, T2> : IConnector
    {
        public void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, uint memberIndex)
        {
            var typeAction = Unsafe.As<MethodParamAction<T1, T2>>(((IntervalAction)action).Action);
            typeAction.Holder = Unsafe.As<IMethodHolder<T1, T2>>(reflectInfo.MethodHolder[memberIndex]);
            typeAction.Instance = component;
        }
    }
}
