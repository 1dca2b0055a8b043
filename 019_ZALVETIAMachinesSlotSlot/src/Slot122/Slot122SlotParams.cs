/*
 * Configures a two-engine slot with a regular engine of 5 columns by 4 rows and a colossal engine
 * of 5 columns by 9 rows. DefineSlotParams adds the regular set first and the colossal set second,
 * so Params[0] is regular and Params[1] is colossal. CreateIconEnumerator and CreateReelsConfig
 * both rely on that order when they index Params by engine. DefineMapReels places both engines in
 * one 10 by 9 view, each with its own win-line range. The correction functions fill cells with
 * random icons taken from the helper's icon arrays.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using ReelsEngine;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122SlotParams : MultiEngineSlotParams
    {
        public readonly List<int> LowIcons = new List<int>();
        private readonly Random _random = new Random();

        public Slot122SlotParams() : base(5, 4)
        {
            SceneVersion = ContentSystem.Scenes.SceneVersion.V3;            
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetRegularReelSlotParams(4));
            Params.Add(GetColossalReelSlotParams(9));
        }

        /// <summary>
        /// The index is ignored. Random.Next excludes its upper bound, so n is always a valid array
        /// index. An empty icon array would make the indexing throw.
        /// </summary>
        protected int RegularCorrectionFunc(int index)
        {
            var n = _random.Next(0, Slot122Helper.RegularSlotIcons.Length);
            return Slot122Helper.RegularSlotIcons[n];
        }

        protected int ColossalCorrectionFunc(int index)
        {
            var n = _random.Next(0, Slot122Helper.ColossalSlotIcons.Length);
            return Slot122Helper.ColossalSlotIcons[n];
        }

        private IGraphicsSlotParams GetRegularReelSlotParams(int rowsCount)
        {
            var result = GetGraphicsSlotParam(rowsCount);

            // These are wild icon 2 and wild icon 25. The stop component reads Params[0].WildIcons
            // to detect the feature.
            result.WildIcons = new List<IconDescr>
            {
                new IconDescr(2),
                new IconDescr(25)
            };

            // Each inner brace pair is one Add call, so the list holds icons 1 and 26.
            result.ScatterIcons = new List<IconDescr>{
            {
                new IconDescr(1)
            },
            {
                new IconDescr(26)
            }};


            result.SuperSymbols = new List<Symbol>
            {
                new Symbol(1,2, 1),
                new Symbol(26, 2, 1),
                new Symbol(3, 4, 1),
                new Symbol(4, 4, 1),
                new Symbol(28, 4, 1)
            };

            return result;
        }

        private IGraphicsSlotParams GetColossalReelSlotParams(int rowsCount)
        {
            var result = GetGraphicsSlotParam(rowsCount);

            result.WildIcons = new List<IconDescr>
            {
                new IconDescr(14)
            };

            result.ScatterIcons = new List<IconDescr>{
            {
                new IconDescr(13)
            },
            {
                new IconDescr(27)
            }};


            result.SuperSymbols = new List<Symbol>
            {
                new Symbol(13,2, 1),
                new Symbol(27, 2, 1),
                new Symbol(15, 6, 1),
                new Symbol(16, 6, 1),
                new Symbol(29, 6, 1)
            };

            return result;
        }

        private SymbolIconsSlotParams GetGraphicsSlotParam(int rowsCount)
        {
            return new SymbolIconsSlotParams()
            {
                SlotColumns = 5,
                SlotRows = rowsCount,
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }

        /// <summary>
        /// Engine 0 gets the regular icon picker. Every other engine index gets the colossal one.
        /// </summary>
        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            Func<int, int> func = RegularCorrectionFunc;
            if (engineIndex != 0)
            {
                func = ColossalCorrectionFunc;
            }
            return new SymbolEnumerator(slotColumns, slotRows, Params[engineIndex].SuperSymbols, func);     
        }

        protected override void DefineMapReels()
        {
            // The rectangle sizes match each engine's 5 columns and its 4 or 9 rows. The second
            // engine begins at 5, which is where the first ends (0 + 5), so the two sit side by
            // side in the 10-wide view.
            ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(0, 3, 5, 4), ViewReelsSize, new WinLinesMapping(1, 25)));
            ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(5, 0, 5, 9), ViewReelsSize, new WinLinesMapping(26, 75)));      
        }

        protected override Evtero.Size ViewReelsSize
        {
            get
            {
                return new Evtero.Size(10, 9);
            }
        }

        protected override DefaultReelsConfig CreateReelsConfig(int engineIndex, Evtero.Components.GameComponent iconHolder, Evtero.Vector2D symbolSize, IGraphicsSlotParams currentParams)
        {
            // The base config is shifted upward by (tallest super-symbol height − 1) symbol
            // heights. For example, a height of 4 with a symbol height of 100 gives an offset of
            // (0, −300).
            var c = base.CreateReelsConfig(engineIndex,iconHolder, symbolSize, currentParams);
            var symbolHeight = GetMaxSymbolHeight(Params[engineIndex].SuperSymbols);
            c.Offset = new Evtero.Vector2D(0, -c.SymbolSize.Y * (symbolHeight - 1));
            return c;
        }

        /// <summary>
        /// Returns 0 for an empty list. In that case the offset above becomes +SymbolSize.Y.
        /// </summary>
        private int GetMaxSymbolHeight(List<Symbol> symbols)
        {
            int i = 0;
            foreach(var s in symbols)
            {
                if(s.Height > i)
                {
                    i = s.Height;
                }
            }
            return i;
        }
    }
}
