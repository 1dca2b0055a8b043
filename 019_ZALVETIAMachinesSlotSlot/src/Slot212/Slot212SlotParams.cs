/*
 * Lays out the Slot212 machine as one 5x3 main board plus three 5x1 row engines used for respins.
 * DefineSlotParams adds four graphics entries, one of three rows and three of one row.
 * DefineMapReels adds four mappings of the same shapes in the same order. One respin activity
 * detector, passed in from outside, decides which mappings are in play.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot141.Engine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    internal class Slot212SlotParams : MultiEngineWithAnimEngineSlotParams
    {
        private readonly IActivityEngineDetector _respinReelsEngineDetector;
        /// <summary>
        /// Zero spacing places icons edge to edge.
        /// </summary>
        protected override float DistanceBeetweenIcons => 0f;

        public Slot212SlotParams(IActivityEngineDetector respinReelsEngineDetector) : base(-1, 5, 3)
        {
            _respinReelsEngineDetector = respinReelsEngineDetector;
            // The scene version and the use of the global provider factory are fixed here for
            // every instance.
            SceneVersion = SceneVersion.V3;
            UseGlobalProviderFactory = true;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }

        protected override void DefineSlotParams()
        {
            //base slot
            Params.Add(GetDefaultGraphicsSlotParam(3));
            // The three single-row entries correspond, in order, to the three 5x1 row mappings in
            // DefineMapReels.
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
            Params.Add(GetDefaultGraphicsSlotParam(1));
        }

        /// <summary>
        /// Every entry has 5 columns and one scatter descriptor, and its wild and bonus lists are
        /// empty; only the row count varies.
        /// </summary>
        protected DefaultGraphicsSlotParams GetDefaultGraphicsSlotParam(int rowsCount)
        {
            return new DefaultGraphicsSlotParams
            {
                SlotColumns = 5,
                SlotRows = rowsCount,
                ScatterIcons = new List<IconDescr>
                {
                    new IconDescr(1, 1)
                },
                WildIcons = new List<IconDescr>(),
                BonusIcons = new List<IconDescr>(),
                ResourceConvention = new MultiEngineResourceNameConvention(),
            };
        }

        protected override void DefineMapReels()
        {
            var rePullSize = new Size(5, 1);

            // The main mapping covers the whole 5x3 view with win lines. Its detector wraps the
            // respin detector in InActivityEngineDetector, while each row mapping below uses the
            // respin detector directly.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize,
                new WinLinesMapping(1, 30),
                new InActivityEngineDetector(_respinReelsEngineDetector)));
            // Rows 0, 1 and 2 of the view each map onto a separate 5x1 engine without win lines,
            // so a respin can run each row on its own.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 1), rePullSize, WinLinesMapping.Wrong, _respinReelsEngineDetector));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 1, 5, 1), rePullSize, WinLinesMapping.Wrong, _respinReelsEngineDetector));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 2, 5, 1), rePullSize, WinLinesMapping.Wrong, _respinReelsEngineDetector));
        }

        protected override Size ViewReelsSize => new Size(5, 3);
    }
}
