/*
 * Binds a DiscreteProperty<T> action to the component and to the property holder at memberIndex;
 * Unsafe.As does no type check, so action and holder must already match T.
 */
using System.Runtime.CompilerServices;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace Evtero.Scene.Builders.V3
{
    public class DiscreteActionConnector<T> : IConnector
    {
        public void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, uint memberIndex)
        {
            var typeAction = Unsafe.As<DiscreteProperty<T>>(action);
            typeAction.Holder = Unsafe.As<IPropertyHolder<T>>(reflectInfo.PropertyHolder[memberIndex]);
            typeAction.Instance = component;
        }
    }
}
