using Slots.Common.StatesApplierSystem.StateAppliers;

namespace Slots.Common.StatesApplierSystem
{
    /// <summary>
    /// Keeps the screens' state appliers; a screen registers its own and disposes it with itself.
    /// </summary>
    public interface IStatesApplierService
    {
        void RegisterStateApplier(IStateApplier stateApplier);
    }

    /// <summary>
    /// A screen that registers its state applier with the states applier service.
    /// </summary>
    public interface IStatesApplierRegistration
    {
        void RegisterToStatesApplier(IStatesApplierService statesApplierService);
    }
}
