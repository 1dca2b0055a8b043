/*
 * Keeps the icon sequence of the base enumerator but replaces one configured placeholder icon,
 * EmptyScatIcon, with a random scatter icon.
 */
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero.Ext.Utils;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.IconEnumerator
{
    public class Slot451IconEnumerator : DefaultIconEnumerator
    {
        private readonly Slot451IconsConfig _iconsConfig;
        
        public Slot451IconEnumerator(int reelCount, int lineCount, Slot451IconsConfig iconsConfig) : base(reelCount, lineCount)
        {
            _iconsConfig = iconsConfig;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var result = base.GetNext(reelIndex, enumerationIndex);

            // For example, when the base returns EmptyScatIcon, a new element of ScatterIcons is
            // picked at random on each call, so the same position can yield a different scatter
            // each time.
            if (_iconsConfig.EmptyScatIcon != result)
            {
                return result;
            }

            return _iconsConfig.ScatterIcons.RandomElement();
        }
    }
}
