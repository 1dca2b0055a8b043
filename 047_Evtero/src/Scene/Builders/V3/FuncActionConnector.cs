using System.Runtime.CompilerServices;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace Evtero.Scene.Builders.V3
{
    public class FuncActionConnector : IConnector
    {
        /// <summary>
        /// Binds a FuncProperty action to the method holder at memberIndex; Unsafe.As does no type
        /// check on the action.
        /// </summary>
        public void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, uint memberIndex)
        {
            var typeAction = Unsafe.As<FuncProperty>(action);
            typeAction.Holder = reflectInfo.MethodHolder[memberIndex];
            typeAction.Instance = component;
        }
    }
}
