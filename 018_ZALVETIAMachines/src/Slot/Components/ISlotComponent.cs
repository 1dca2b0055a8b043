using System;
using Evtero.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// A part of a slot game. The game calls, in this order: SetGameEnvironment and Load, InitializeStateMachine,
    /// OnGameSceneLoaded, Subscribe, Initialize; then Unsubscribe, Deinitialize, Unload and Dispose when it closes.
    /// </summary>
    public interface ISlotComponent : IDisposable
    {
        void SetGameEnvironment(MachineEnvironment environment);

        void Load(LoadContext context);

        void InitializeStateMachine();

        void OnGameSceneLoaded(GameComponent scene);

        void Subscribe();

        void Initialize();

        void Unsubscribe();

        void Deinitialize();

        void Unload(LoadContext context);
    }
}
