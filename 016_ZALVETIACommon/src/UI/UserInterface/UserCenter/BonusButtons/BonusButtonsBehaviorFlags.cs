using System;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
    /// <summary>
    /// Bit flags: single bits 1, 2 and 4 combine, so AllActive = 7 and TtbGwActive = 5.
    /// </summary>
    [Flags]
    public enum BonusButtonsBehaviorFlags
    {
        None = 0,
        TtbActive = 1 << 0,
        AwmActive = 1 << 1,
        TtbAwmActive = TtbActive | AwmActive,
        GwActive = 1 << 2,
        TtbGwActive = TtbActive | GwActive,
        AwmGwActive = AwmActive | GwActive,
        AllActive = TtbAwmActive | GwActive,
        // The names the behaviour factory uses: the time travel bonus owned (active) or offered
        // free, the always-win machine, the goddess wheel.
        TtbOwning = TtbActive,
        Awm = AwmActive,
        Gw = GwActive,
        TtbFree = 1 << 3
    }
}
