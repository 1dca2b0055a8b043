/*
 * Configures a single engine with 5 reels by 3 rows. Icons 1 and 14 are scatters, 0 and 13 are
 * bonus icons, and 15 through 23 are wilds. One reel mapping covers the whole 5 by 3 view with an
 * always-active engine detector.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot142
{
    internal class Slot142SlotParams : MultiEngineSlotParams
    {
        /// <summary>
        /// Footer type and scene version are set here, and GetSlotParams later copies the scene
        /// version into the per-engine params.
        /// </summary>
        public Slot142SlotParams() : base(-1, -1)
        {
            FooterType = FooterType.SecondItemWin;
            SceneVersion = SceneVersion.V2;
        }

        protected override void DefineSlotParams()
        {
            // Arguments are line count first, so this means 3 rows and 5 columns.
            Params.Add(GetSlotParams(3, 5));
        }

        private DefaultGraphicsSlotParams GetSlotParams(int lineCount, int reelCount)
        {
            // Enumerable.Range(15, 9) yields the nine ids 15 through 23 as wild icons.
            return new DefaultGraphicsSlotParams
            {
                SlotRows = lineCount,
                SlotColumns = reelCount,
                ScatterIcons = new List<IconDescr>
                {
                    new IconDescr(1, 1),
                    new IconDescr(14, 1)
                },
                BonusIcons = new List<IconDescr>
                {
                    new IconDescr(0, 1),
                    new IconDescr(13, 1)
                },
                WildIcons = Enumerable.Range(15, 9).Select(x => new IconDescr(x, 1)).ToList(),
                ResourceConvention = new MultiEngineResourceNameConvention(),
                SceneVersion = SceneVersion
            };
        }

        protected override void DefineMapReels()
        {
            // The mapped rectangle starts at 0,0 and spans 5 by 3, the same size as ViewReelsSize,
            // so it covers the full view.
            ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(0, 0, 5, 3), ViewReelsSize,
                new WinLinesMapping(1, 30), new AlwaysActiveEngineDetector()));
        }

        protected override Evtero.Size ViewReelsSize { get { return new Evtero.Size(5, 3); } }
    }
}
