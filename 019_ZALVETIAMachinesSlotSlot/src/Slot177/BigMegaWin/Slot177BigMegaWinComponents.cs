using ZALVETIA.Machines.Slot.ExtraWinsComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.BigMegaWin
{
    /// <summary>The big win of machine 177 (and 197): the framework's big win, with no locker.</summary>
    internal class Slot177BigWinComponent : BigWinComponent
    {
    }

    /// <summary>The mega win of machine 177 (and 197): the framework's mega win, with no locker.</summary>
    internal class Slot177MegaWinComponent : MegaWinComponent
    {
    }
}
