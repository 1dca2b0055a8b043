/*
 * Lists extra win kinds, each tagged with a ValueAttribute string. The tag and the member name
 * differ in places, such as Slot178Respins carrying RESPINS, so the two are not interchangeable.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Ext;

namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    public enum ExtraWinType
    {
        [ValueAttribute("Undefined")]
        Undefined,

        [ValueAttribute("NORMAL")]
        Normal,

        [ValueAttribute("BIGWIN")]
        BigWin,

        [ValueAttribute("BIGWIN_AND_DUST")]
        BigWinAndDust,

        [ValueAttribute("MEGA_WIN")]
        MegaWin,

        [ValueAttribute("SUPER_WIN")]
        SuperWin,

        [ValueAttribute("FREE_XP_BIG_WIN")]
        FreeXpBigWin,

        [ValueAttribute("EPIC_WIN")]
        EpicWin,

        [ValueAttribute("RESPINS")]
        Slot178Respins,

        [ValueAttribute("ULTIMATE_WIN")]
        UltimateWin
    }
}
