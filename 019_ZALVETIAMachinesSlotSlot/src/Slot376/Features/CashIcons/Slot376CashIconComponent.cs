using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot424.Components;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.CashIcons
{
    /// <summary>Slot376's cash icons: 424's (its builder module is 424's), their prices from the start's paytable.</summary>
    public class Slot376CashIconComponent : Slot424CashIconsComponent
    {
        public Slot376CashIconComponent(ICashIconsController cashIconsController, IList<int> cashIconIds, IResponseProvider<Slot424MaasStartGameModel> startGameResponseProvider)
            : base(cashIconsController, cashIconIds, startGameResponseProvider)
        {
        }
    }
}
