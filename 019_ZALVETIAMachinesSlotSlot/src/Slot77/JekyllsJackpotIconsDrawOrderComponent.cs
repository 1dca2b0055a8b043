using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The jackpot machines' draw order: their stacked icons (a stack runs over its neighbours' cells) and then their
    /// bonus icons drawn above the others, as the slot's parameters name them.
    /// </summary>
    public class JekyllsJackpotIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        public override void Load(LoadContext context)
        {
            base.Load(context);
            var stackedIcons = (context.SlotParams as IStackedIconsSlotParams)?.StackedIcons.Select(icon => icon.IconIndex);
            _upperStaticIcons.AddRange(stackedIcons ?? Enumerable.Empty<int>());
            _upperStaticIcons.AddRange((context.SlotParams as ICustomBonusGraphicsSlotParams)?.BonusIcons ?? Enumerable.Empty<int>());
        }
    }
}
