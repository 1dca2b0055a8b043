/*
 * Holds the string key RespinModeFakeReels, whose value equals its name.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442
{
    public class Slot442SharedDataTag
    {
        public const string RespinModeFakeReels = "RespinModeFakeReels";
    }
}
