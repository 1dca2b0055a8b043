using System.Runtime.CompilerServices;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace Evtero.Scene.Builders.V3
{
    public class FuncActionConnector : IConnector
    {
        /// <summary>
        /// Binds the MethodAction inside the IntervalAction that BuildMethodAction makes for a
        /// method without parameters to the method holder at memberIndex; Unsafe.As does no type
        /// check on the action.
        /// </summary>
        public void Connect(AbstractIntervalAction action, IReflectComponent component, in NodeReflectInfo reflectInfo, uint memberIndex)
        {
            var typeAction = Unsafe.As<MethodAction>(((IntervalAction)action).Action);
            typeAction.Holder = reflectInfo.MethodHolder[memberIndex];
            typeAction.Instance = component;
        }
    }
}
