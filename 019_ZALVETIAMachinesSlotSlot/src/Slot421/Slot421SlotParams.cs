/*
 * Configures the Slot421 slot parameters from its main config: reel and line counts, the MegaWays
 * footer and the wild icons. It also supplies the separated resource-name convention and the icon
 * enumerator, which is built from those reel and line counts.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot221;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot421
{
    internal class Slot421SlotParams : DefaultGraphicsSlotParams
    {
        public Slot421SlotParams(Slot421MainConfig config)
        {
            UseGlobalProviderFactory = true;
            FooterType = SlotCommon.FooterType.MegaWays;
            ReelCount = config.ParamsConfig.ReelCount;
            LineCount = config.ParamsConfig.LineCount;
            WildIcons = new List<IconDescr>();
            // Each configured wild entry is wrapped in its own IconDescr and added to the list
            // created on the line above.
            config.Icons.WildIcons.ForEach(i => WildIcons.Add(new IconDescr(i)));
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot221IconEnumerator(ReelCount, LineCount);
        }
    }
}
