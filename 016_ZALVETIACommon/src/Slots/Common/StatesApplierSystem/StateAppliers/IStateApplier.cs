using System;

namespace Slots.Common.StatesApplierSystem.StateAppliers
{
    /// <summary>
    /// Puts a screen's state machines into the states the states applier service hands out.
    /// </summary>
    public interface IStateApplier : IDisposable
    {
    }
}
