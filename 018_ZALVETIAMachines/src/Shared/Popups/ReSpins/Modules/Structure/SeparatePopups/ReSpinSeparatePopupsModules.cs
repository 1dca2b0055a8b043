using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SeparatePopups
{
    /// <summary>
    /// The re-spins' start popup of the separate popups' structure: the single structure's start popup, closed as its
    /// structure says (417 names the separate structure's modules; no file holds a popup of their own).
    /// </summary>
    public class ReSpinSeparatePopupsStartModule : SingleStructureReSpinsStartPopupModule
    {
        public ReSpinSeparatePopupsStartModule(PopupClosingStructureType closingStructureType) : base(closingStructureType)
        {
        }
    }

    /// <summary>
    /// The re-spins' end popup of the separate structure when they won: the single structure's end popup (its data tells
    /// the win), closed as its structure says.
    /// </summary>
    public class ReSpinSeparatePopupsEndWinModule : SingleStructureReSpinsEndPopupModule
    {
        public ReSpinSeparatePopupsEndWinModule(PopupClosingStructureType closingStructureType) : base(closingStructureType)
        {
        }
    }

    /// <summary>
    /// The re-spins' end popup of the separate structure when they won nothing: the same end popup; where a machine
    /// loads both end modules, the one loaded last closes it.
    /// </summary>
    public class ReSpinSeparatePopupsEndNoWinModule : SingleStructureReSpinsEndPopupModule
    {
        public ReSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType closingStructureType) : base(closingStructureType)
        {
        }
    }
}
