/*
 * Slot222 config pieces: an int value per jackpot type, the icon ids that may be replaced, and a
 * single jackpot id.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot218;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config
{

    public interface ISlot222JackpotValues
    {
        IDictionary<JackpotTypes, int> JackpotValueDictionary { get; }
    }

    public interface ISlot222ReplaceableIcons
    {
        IList<int> ReplaceableIconIds { get; }
    }

    public interface ISlot222JackieJackpot
    {
        int JackieJackpotId { get; }
    }
}
