/*
 * Configures a single 5-reel, 3-row engine with a double-button footer and the normal scene
 * version. It registers the config's scatter and free-spins scatter icons, each described with 1.
 * The view rectangle maps onto that engine, which uses win-line arguments 1 and 40 and an
 * always-active detector.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163SlotParams : MultiEngineSlotParams
    {
        private readonly Slot163Config _slotConfig;

        public Slot163SlotParams(Slot163Config slotConfig) : base(-1, -1)
        {
            _slotConfig = slotConfig;
            FooterType = FooterType.DoubleButtons;
            SceneVersion = SceneVersion.Normal;
        }

        protected override void DefineSlotParams()
        {
            // Arguments are lines first, then reels, so this requests 3 rows and 5 columns.
            Params.Add(GetSlotParams(3, 5));
        }

        private DefaultGraphicsSlotParams GetSlotParams(int lineCount, int reelCount)
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = lineCount,
                SlotColumns = reelCount,
                ScatterIcons = new List<IconDescr> { new IconDescr(_slotConfig.Icons.ScatterIconId, 1), new IconDescr(_slotConfig.Icons.FreeSpinsScatterIconId, 1) },
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(
                new Rectangle(0, 0, 5, 3),
                ViewReelsSize,
                new WinLinesMapping(1, 40),
                new AlwaysActiveEngineDetector()
                ));
        }

        protected override Size ViewReelsSize
        {
            get { return new Size(5, 3); }
        }
    }
}
