/*
 * Feeds win tapes to the base enumerator after swapping every empty-icon id for a random regular
 * icon, so the base class never receives the empty id.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using Evtero.Ext.Utils;
using ReelsEngine;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot450
{
    public class Slot450IconEnumerator : DefaultIconEnumerator
    {
        private readonly Slot450MainConfig _config;

        public Slot450IconEnumerator(Slot450MainConfig config, int reelCount, int lineCount) : base(reelCount, lineCount)
        {
            _config = config;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // ToArray copies the tapes into a mutable list, so the sequence passed in is not
            // altered by the replacement.
            var iconList = tapes.ToArray();
            ReplaceEmptySpaces(iconList);
            
            base.SetWinTapes(reel, iconList);
        }

        private void ReplaceEmptySpaces(IList<int> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] == _config.Icons.EmptyIconId)
                {
                    // Each empty slot draws independently, so two empties on one reel may get
                    // different icons.
                    icons[i] = _config.Icons.RegularIcons.RandomElement();
                }
            }
        }
    }
}
