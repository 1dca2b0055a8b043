using Autofac;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>
    /// The container-built game state machine's set of a machine with several reel engines: the same list,
    /// whose reel engine, icon model and spin animations the machine's module (a multi-engine module)
    /// registers in their multi-engine forms.
    /// </summary>
    public class MultiEngineGameStateMachineIocBuilder<TModule> : DynamicGameStateMachineIocBuilder<TModule>
        where TModule : Module, new()
    {
        public MultiEngineGameStateMachineIocBuilder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
