using Evtero.Components;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.Stack;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// The one stacked animation component of a single-engine slot (98's): the machine's component of the given type,
    /// made here and taken through the slot's steps, whose stacks play as the reels stop (a runner after the stop).
    /// </summary>
    public class SingleStackedAnimComponent<T> : SlotComponent, ISlotComponent, IRunnerComponent where T : StackedAnimationComponent, new()
    {
        private readonly T _component = new T();

        public override void SetGameEnvironment(MachineEnvironment environment)
        {
            base.SetGameEnvironment(environment);
            _component.SetGameEnvironment(environment);
        }

        void ISlotComponent.InitializeStateMachine()
        {
            InitializeStateMachine();
            _component.InitializeStateMachine();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _component.Load(context);
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            _component.OnGameSceneLoaded(scene);
        }

        public override void Subscribe()
        {
            _component.Subscribe();
        }

        public override void Initialize()
        {
            _component.Initialize();
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            _component.Run(awaiter);
        }

        public override void Unsubscribe()
        {
            _component.Unsubscribe();
        }

        public override void Deinitialize()
        {
            _component.Deinitialize();
        }

        public override void Unload(LoadContext context)
        {
            _component.Unload(context);
        }

        public override void Dispose()
        {
            _component.Dispose();
            base.Dispose();
        }
    }
}
