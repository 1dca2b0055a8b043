/*
 * Describes the Slot450 reel layout to the multi-engine framework. Reel and line counts and the
 * scatter and wild icons come from Slot450MainConfig. The framework calls the overridden hooks to
 * get the icon enumerator, the graphics params and the reel mapping. There is one mapping spanning
 * the whole view, with an always-active engine detector, and each engine's icons pass through
 * Slot450IconEnumerator.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot450
{
    internal class Slot450SlotParams : MultiEngineSlotParams
    {
        private readonly Slot450MainConfig _config;
        protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount,_config.ParamsConfig.LineCount);
        
        /// <summary>
        /// The base constructor gets -1 for both counts; the real ReelCount and LineCount are
        /// assigned right after, from the config.
        /// </summary>
        public Slot450SlotParams(Slot450MainConfig config) : base(-1, -1)
        {
            _config = config;
            UseGlobalProviderFactory = true;
            FooterType = FooterType.Free;
            ReelCount = _config.ParamsConfig.ReelCount;
            LineCount = _config.ParamsConfig.LineCount;
            ScatterIcons = _config.Icons.ScatterIcons.ConvertAll(x => new IconDescr(x));
            WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x));
            SuperSymbols = new List<Symbol>();
        }
        
        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            return new Slot450IconEnumerator(_config, slotColumns, slotRows);
        }
        
        protected override void DefineSlotParams()
        {
            // The graphics params are fixed at 5 reels by 5 lines, independent of the counts in
            // the config.
            this.Params.Add(GetSymbolGraphicsSlotParams(5, 5));
        }

        protected override void DefineMapReels()
        {
            // The mapping's rectangle is built from ViewReelsSize, so it covers the full
            // configured reel area.
            this.ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, WinLinesMapping.Wrong,
                new AlwaysActiveEngineDetector()));
        }
        
        private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
        {
            return new DefaultGraphicsSlotParams
            {
                ReelCount = reelCount,
                LineCount = lineCount,
                BonusIcons = new List<IconDescr>(),
                ScatterIcons = _config.Icons.ScatterIcons.ConvertAll(x => new IconDescr(x)),
                WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x)),
                SuperSymbols = new List<Symbol>(),
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }
    }
}
