/*
 * Declares a payload-free event type that Slot455GameController listens for through IListener.
 */
using Slots.Common.Controllers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Events
{
    public class Slot455BonusGameScreenClosedEvent : IEvent {}
}
