/*
 * Collects the static and animated scene components and the sounds for each plain icon and each
 * super symbol, and serves them by icon index. The constructor stores the symbols, then looks up
 * icons 0 to iconsCount-1 by names from the name convention, then each symbol under its base name
 * suffixed with height and width. Found components are wrapped and stored in shared dictionaries:
 * plain icons under their index, symbols under ComplexIndex. Icon falls back from a base index to
 * its symbol's ComplexIndex entry.
 */
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ReelsEngine
{
    public class SymbolIconModel : IconModelBase, IIconModel
    {
        /// <summary>
        /// Base name, then Height, then Width, e.g. base name N with Height 2 and Width 3 gives
        /// N_2x3.
        /// </summary>
        const string SymbolNameFormat = "{0}_{1}x{2}";

        /// <summary>
        /// Read-only view over the list passed in, so later changes to that list show through.
        /// </summary>
        public readonly IReadOnlyCollection<Symbol> Symbols;

        /// <summary>
        /// Uses the number of children of the icons scene as the icon count.
        /// </summary>
        public SymbolIconModel(GameComponent iconsScene, GameComponent soundsScene, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params string[] animationNames) : this(iconsScene, soundsScene, iconsScene.GetChildren().Count, nameConvention, superSymbols, animationNames)
        {
        }

        /// <summary>
        /// Plain icons and symbols share these keys, so a symbol's ComplexIndex must differ from
        /// every icon index and every other ComplexIndex, or Dictionary.Add throws.
        /// </summary>
        protected readonly IDictionary<int, GameComponent> _static = new Dictionary<int, GameComponent>();

        protected readonly IDictionary<int, GameComponent> _animated = new Dictionary<int, GameComponent>();

        protected readonly IDictionary<int, ISoundPlayerWrapper> _sounds = new Dictionary<int, ISoundPlayerWrapper>();

        public SymbolIconModel(GameComponent iconsScene, GameComponent soundsScene, int iconsCount, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params string[] animationNames)
        {
            // Symbols is set first because CollectSymbols iterates it; icons are collected before
            // symbols.
            Symbols = new ReadOnlyCollection<Symbol>(superSymbols);
            CollectIcons(iconsScene, soundsScene, iconsCount, nameConvention, animationNames);
            CollectSymbols(iconsScene, soundsScene, nameConvention, animationNames);
        }

        private void CollectIcons(GameComponent icons, GameComponent soundsScene, int iconsCount, IIconNameConvention nameConvention, string[] animationNames)
        {
            // Every index is tried; one whose components are missing from the scene is left out of
            // the dictionaries.
            for (int index = 0; index < iconsCount; index++)
            {
                string staticName = GetStaticIconName(index, nameConvention);
                string animatedName = GetAnimatedIconName(index, nameConvention);
                string soundName = GetIconSoundName(index, nameConvention);
                CreateIcon(index, icons, staticName, animatedName, animationNames);
                CreateIconSound(index, soundsScene, soundName);
            }
        }

        private void CollectSymbols(GameComponent icons, GameComponent soundsScene, IIconNameConvention nameConvention, string[] animationNames)
        {
            foreach (Symbol symbol in Symbols)
            {
                string staticName = GetStaticSymbolName(symbol, nameConvention);
                string animatedName = GetAnimatedSymbolName(symbol, nameConvention);
                string soundName = GetSymbolSoundName(symbol, nameConvention);
                CreateSymbol(symbol, icons, staticName, animatedName, animationNames);
                CreateSymbolSound(symbol, soundsScene, soundName);
            }
        }

        protected virtual string GetStaticIconName(int index, IIconNameConvention nameConvention)
        {
            return nameConvention.GetName(index, false);
        }

        protected virtual string GetAnimatedIconName(int index, IIconNameConvention nameConvention)
        {
            return nameConvention.GetName(index, true);
        }

        protected virtual string GetIconSoundName(int index, IIconNameConvention nameConvention)
        {
            return nameConvention.GetSoundName(index);
        }

        /// <summary>
        /// The name convention gives the base icon name, to which the size suffix is added.
        /// </summary>
        protected virtual string GetStaticSymbolName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, false), symbol.Height, symbol.Width);
        }

        protected virtual string GetAnimatedSymbolName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, true), symbol.Height, symbol.Width);
        }

        protected virtual string GetSymbolSoundName(Symbol symbol, IIconNameConvention nameConvention)
        {
            return string.Format(SymbolNameFormat, nameConvention.GetSoundName(symbol.Index), symbol.Height, symbol.Width);
        }

        /// <summary>
        /// Looks up both variants by id and stores each one found under the symbol's ComplexIndex;
        /// either may be absent.
        /// </summary>
        protected virtual void CreateSymbol(Symbol symbol, GameComponent icons, string staticId,
            string animatedId, string[] animationNames)
        {
            int symbolIndex = symbol.ComplexIndex;
            var staticSymol = icons.FindById<GameComponent>(staticId);
            var animatedSymbol = icons.FindById<GameComponent>(animatedId);
            if (staticSymol != null)
            {
                var staticSymolWrap = CreateStaticSymbolWrap(symbol, staticSymol);
                _static.Add(symbolIndex, staticSymolWrap);
            }
            if (animatedSymbol != null)
            {
                var animatedSymbolWrap = CreateAnimatedSymbolWrap(symbol, animatedSymbol, animationNames);
                _animated.Add(symbolIndex, animatedSymbolWrap);
            }
        }

        protected virtual void CreateIcon(int index, GameComponent icons, string staticId,
            string animationId, string[] animationNames)
        {
            var staticSymol = icons.FindById<GameComponent>(staticId);
            var animatedSymbol = icons.FindById<GameComponent>(animationId);
            if (staticSymol != null)
            {
                var staticSymolWrap = CreateStaticIconWrap(index, staticSymol);
                _static.Add(index, staticSymolWrap);
            }
            if (animatedSymbol != null)
            {
                var animatedSymbolWrap = CreateAnimatedIconWrap(index, animatedSymbol, animationNames);
                _animated.Add(index, animatedSymbolWrap);
            }
        }

        protected virtual GameComponent CreateStaticSymbolWrap(Symbol symbol, GameComponent staticSymol)
        {
            // Symbol wraps default to the icon wrap keyed by ComplexIndex, so overriding the icon
            // methods also changes symbols.
            return CreateStaticIconWrap(symbol.ComplexIndex, staticSymol);
        }

        protected virtual GameComponent CreateStaticIconWrap(int index, GameComponent staticIcon)
        {
            return WrapIcon(staticIcon);
        }

        protected virtual GameComponent CreateAnimatedSymbolWrap(Symbol symbol, GameComponent animatedSymbol, string[] animationNames)
        {
            return CreateAnimatedIconWrap(symbol.ComplexIndex, animatedSymbol, animationNames);
        }

        /// <summary>
        /// Wraps the component and collects actions for each requested animation name.
        /// </summary>
        protected virtual GameComponent CreateAnimatedIconWrap(int index, GameComponent animatedIcon, string[] animationNames)
        {
            var animatedSymbolWrap = WrapIcon(animatedIcon);
            foreach (string animationName in animationNames)
            {
                CollectActions(animatedSymbolWrap, animationName, -1);
            }
            return animatedSymbolWrap;
        }

        /// <summary>
        /// Uses the found component when it is itself a valid sound, else tries its first child;
        /// nothing is stored if neither qualifies or the id is not found.
        /// </summary>
        private void CreateIconSound(int index, GameComponent soundsScene, string soundId)
        {
            var soundContainer = soundsScene.FindById<GameComponent>(soundId);
            if (soundContainer != null)
            {
                var soundWrapper =
                    SoundPlayerWrapperBuilder.IsValideComponent(soundContainer)
                    ? SoundPlayerWrapperBuilder.ToSoundWrapper(soundContainer)
                    : SoundPlayerWrapperBuilder.IsValideComponent(soundContainer.GetChildren()[0])
                    ? SoundPlayerWrapperBuilder.ToSoundWrapper(soundContainer.GetChildren()[0])
                    : null;
                if (soundWrapper != null)
                {
                    _sounds.Add(index, soundWrapper);
                }
            }
        }

        private void CreateSymbolSound(Symbol symbol, GameComponent soundsScene, string soundId)
        {
            CreateIconSound(symbol.ComplexIndex, soundsScene, soundId);
        }

        /// <summary>
        /// Counts static entries of plain icons and symbols together, the same for every reel.
        /// </summary>
        public virtual int IconCount(int reelIndex)
        {
            return _static.Count;
        }

        /// <summary>
        /// Tries the exact index first; when missing, the first symbol whose base Index matches
        /// supplies its ComplexIndex entry; null when neither exists.
        /// </summary>
        public virtual GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            var icon = GetIcon(iconIndex, animated);
            if (icon != null)
                return icon;
            var symbolIndex = GetSymbolIndex(iconIndex);
            if (symbolIndex >= 0)
            {
                return GetIcon(symbolIndex, animated);
            }
            return null;
        }

        GameComponent GetIcon(int iconIndex, bool animated)
        {
            GameComponent icon;
            if (animated)
                _animated.TryGetValue(iconIndex, out icon);
            else
                _static.TryGetValue(iconIndex, out icon);
            return icon;
        }


        /// <summary>
        /// Returns -1 when no symbol has this base index, which Icon treats as no fallback.
        /// </summary>
        private int GetSymbolIndex(int iconIndex)
        {
            var symbol = Symbols.FirstOrDefault(s => s.Index == iconIndex);
            if (symbol != null)
                return symbol.ComplexIndex;
            return -1;
        }

        /// <summary>
        /// Null when no sound was found for this index.
        /// </summary>
        public ISoundPlayerWrapper GetIconSound(int iconIndex)
        {
            _sounds.TryGetValue(iconIndex, out var iconSound);
            return iconSound;
        }
    }
}
