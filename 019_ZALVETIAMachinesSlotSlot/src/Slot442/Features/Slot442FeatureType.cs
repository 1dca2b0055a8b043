/*
 * Feature types whose Value strings are the decimal form of each explicit number from 0 to 5, so
 * None, at 0, is also the default value.
 */
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features
{
    public enum Slot442FeatureType
    {
        [Value("0")]
        None = 0,
        [Value("1")]
        FullReelWilds = 1,
        [Value("2")]
        DoublePayingSymbols = 2,
        [Value("3")]
        ScatteredRandomWilds = 3,
        [Value("4")]
        StackedSymbol = 4,
        [Value("5")]
        SymbolReplacement = 5
    }
}
