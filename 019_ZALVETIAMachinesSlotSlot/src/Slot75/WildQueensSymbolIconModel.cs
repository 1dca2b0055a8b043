/*
 * Icon model that builds static, animated and sound asset names by joining the naming convention's
 * name with the symbol's height and width. It takes its icon count from the number of children in
 * the icons scene. With the pattern {0}{1}{2}, a name "s" for a symbol 2 high and 1 wide becomes
 * "s21". SymbolNamePattern is virtual, so a subclass can change all three names at once.
 */
using System.Collections.Generic;
using Evtero.Scene.V2;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    internal class WildQueensSymbolIconModel : SymbolIconModel
    {
        public WildQueensSymbolIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params string[] animationNames)
            : base(iconsScene, soundsScene, iconsScene.Children.Count, nameConvention, superSymbols, animationNames)
        {
        }

        protected virtual string SymbolNamePattern { get { return "{0}{1}{2}"; } }

        protected override string GetStaticSymbolName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNamePattern, nameConvention.GetName(symbol.Index, false), symbol.Height, symbol.Width);
        }
        protected override string GetAnimatedSymbolName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNamePattern, nameConvention.GetName(symbol.Index, true), symbol.Height, symbol.Width);
        }
        protected override string GetSymbolSoundName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNamePattern, nameConvention.GetSoundName(symbol.Index), symbol.Height, symbol.Width);
        }
    }
}
