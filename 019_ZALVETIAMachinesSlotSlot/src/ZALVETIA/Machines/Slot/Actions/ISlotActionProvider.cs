using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>Builds one of a slot's animations (a spin's start or stop, its win lines...) when it is to play.</summary>
    public interface ISlotActionProvider
    {
        AbstractIntervalAction GetAction();
    }

    /// <summary>A slot animation provider of a kind (the kinds of win line animations, say).</summary>
    public interface ISlotActionProvider<out TActionType> : ISlotActionProvider
    {
        TActionType ActionType { get; }
    }
}
