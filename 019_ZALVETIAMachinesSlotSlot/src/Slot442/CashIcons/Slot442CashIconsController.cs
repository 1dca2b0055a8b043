/*
 * Cash icon controller that removes any existing entry for an icon id before calling the base
 * registration. A repeated id therefore ends up registered with the latest model and price.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.CashIcons;

public class Slot442CashIconsController : DefaultCashIconsController
{
    public override void RegisterIcon(IIconModel iconModel, int iconId, double price)
    {
        if (IsIconExists(iconModel, iconId))
        {
            RemoveIcon(iconId);
        }

        base.RegisterIcon(iconModel, iconId, price);
    }

    private void RemoveIcon(int iconId)
    {
        IconsById?.Remove(iconId);
    }
}
