using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using Evtero.Ext.Utils;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.IconEnumerator
{
    /// <summary>
    /// Shows each mystery icon on a reel's win tape as a random regular icon before the base
    /// enumerator sees it, as the fake reels show them.
    /// </summary>
    public class Slot409IconEnumerator : DefaultIconEnumerator
    {
        private readonly Slot409IconsConfig _iconsConfig;

        public Slot409IconEnumerator(int reelCount, int lineCount, Slot409IconsConfig iconsConfig) : base(reelCount, lineCount)
        {
            _iconsConfig = iconsConfig;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            var icons = tapes.ToArray();
            for (int i = 0; i < icons.Length; i++)
            {
                if (icons[i] == _iconsConfig.Mystery1 || icons[i] == _iconsConfig.Mystery2)
                {
                    icons[i] = _iconsConfig.RegularIcons.RandomElement();
                }
            }

            base.SetWinTapes(reel, icons);
        }
    }
}
