/*
 * Builds lookup tables of icon scene nodes and sounds for a reel engine from two scene trees.
 * Plain icons are taken from the direct children of the icons scene, keyed by the number left
 * after stripping the static or animated pattern from their ids, and sounds are then looked up for
 * every collected id. Super symbols are found by a name built from their base icon name, height
 * and width, and are stored under their ComplexIndex in the same tables. Lookups by icon index
 * fall back to the first symbol sharing that index, and the explicit IIconModel members adapt the
 * results for the engine.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using ReelsEngine;
using ZALVETIA.Machines.Core.Sounds;

namespace ZALVETIA.Machines.Core.Icons {
    public class SymbolIconModel : IconModelBase, IIconModel {
        /// <summary>
        /// Name, height, width: an icon named N with Height 2 and Width 3 gives N_2x3.
        /// </summary>
        private const string SymbolNameFormat = "{0}_{1}x{2}";

        public readonly IReadOnlyCollection<Symbol> Symbols;

        protected readonly IDictionary<int, AbstractNode> _static = new Dictionary<int, AbstractNode>();

        protected readonly IDictionary<int, AbstractNode> _animated = new Dictionary<int, AbstractNode>();

        protected readonly IDictionary<int, SoundPlayerNode> _sounds = new Dictionary<int, SoundPlayerNode>();

        public SymbolIconModel( ContainerNode iconsScene, ContainerNode soundsScene,
            IIconNameConvention nameConvention, IList<Symbol> superSymbols, params string[] animationNames ) {
            // ReadOnlyCollection wraps the given list rather than copying it, so later changes to
            // superSymbols show through Symbols.
            Symbols = new System.Collections.ObjectModel.ReadOnlyCollection<Symbol>( superSymbols );

            // Icons come first so that their sounds are in place before CreateSymbolSound checks
            // for them.
            CollectIcons( iconsScene.Children.ToList(), soundsScene, nameConvention, animationNames );
            CollectSymbols( iconsScene, soundsScene, nameConvention, animationNames );
        }

        private void CollectIcons(IReadOnlyList<AbstractNode> icons, ContainerNode soundsScene, IIconNameConvention nameConvention, string[] animationNames) {
            foreach (var icon in icons) CreateIcon(icon, nameConvention, animationNames);
            // Ids are made distinct across both tables, so Add cannot meet a duplicate here; ids
            // without a sound are skipped.
            foreach (var iconId in new List<int>(_static.Keys.Concat(_animated.Keys)).Distinct()) {
                var iconSoundName = GetIconSoundName(iconId, nameConvention);
                var iconSound = GetIconSound(soundsScene, iconSoundName);
                if (iconSound != null) _sounds.Add(iconId,  iconSound);
            }
        }

        void CollectSymbols(ContainerNode icons, ContainerNode soundsScene, IIconNameConvention nameConvention, string[] animationNames) {
            foreach (var symbol in Symbols) {
                var staticSymbolName = GetStaticSymbolName(symbol, nameConvention);
                var animatedSymbolName = GetAnimatedSymbolName(symbol, nameConvention);
                CreateSymbol(symbol, icons, staticSymbolName, animatedSymbolName, animationNames);

                CreateSymbolSound(symbol, soundsScene, nameConvention);
            }
        }

        protected virtual string GetStaticIconName(int index, IIconNameConvention nameConvention) {
            return nameConvention.GetName(index, false);
        }

        protected virtual string GetAnimatedIconName(int index, IIconNameConvention nameConvention) {
            return nameConvention.GetName(index, true);
        }

        protected virtual string GetIconSoundName(int index, IIconNameConvention nameConvention) {
            return nameConvention.GetSoundName(index);
        }

        protected virtual string GetStaticSymbolName(Symbol symbol, IIconNameConvention nameConvention) {
            return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, false), symbol.Height, symbol.Width);
        }

        protected virtual string GetAnimatedSymbolName(Symbol symbol, IIconNameConvention nameConvention) {
            return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, true), symbol.Height, symbol.Width);
        }

        protected virtual string GetSymbolSoundName(Symbol symbol, IIconNameConvention nameConvention) {
            return string.Format(SymbolNameFormat, nameConvention.GetSoundName(symbol.Index), symbol.Height, symbol.Width);
        }

        protected virtual void CreateSymbol(Symbol symbol, ContainerNode icons, string staticId, string animatedId, string[] animationNames) {
            // Symbols share the icon tables under ComplexIndex, which must differ from every plain
            // icon id already collected, because Dictionary.Add throws on an existing key.
            int index = symbol.ComplexIndex;
            var staticSymbol = icons.FindById<AbstractNode>(staticId);
            var animatedSymbol = icons.FindById<AbstractNode>(animatedId);

            if (staticSymbol != null) {
                var staticSymbolWrap = CreateStaticSymbolWrap(symbol, staticSymbol);
                _static.Add(index, staticSymbolWrap);
            }

            if (animatedSymbol != null) {
                var animatedSymbolWrap = CreateAnimatedSymbolWrap(symbol, animatedSymbol, animationNames);
                _animated.Add(index, animatedSymbolWrap);
            }
        }

        protected virtual void CreateIcon(AbstractNode icon, IIconNameConvention nameConvention, string[] animationNames) {
            if (string.IsNullOrEmpty(icon.Id)) {
                return;
            }

            int id;

            // Every occurrence of the pattern is removed and the rest must parse as an int. An id
            // that parses after the static replace counts as static, so the animated pattern is
            // tried only when that fails, and ids matching neither are ignored.
            if (int.TryParse(icon.Id.Replace(nameConvention.StaticIconPattern, string.Empty), out id)) {
                if (!_static.ContainsKey(id)) {
                    var staticIconWrap = CreateStaticIconWrap(id, icon);
                    _static.Add(id, staticIconWrap);
                }
                else if (System.Diagnostics.Debugger.IsAttached) {
                    System.Diagnostics.Debugger.Break();
                }
            }
            else if(int.TryParse(icon.Id.Replace(nameConvention.AnimatedIconPattern, string.Empty), out id)) {
                if (!_animated.ContainsKey(id)) {
                    var animatedIconWrap = CreateAnimatedIconWrap(id, icon, animationNames);
                    _animated.Add(id, animatedIconWrap);
                }
                else if (System.Diagnostics.Debugger.IsAttached) {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Symbol wraps delegate to the icon wraps with the symbol's ComplexIndex, so overriding an
        /// icon wrap also changes symbols unless this method is overridden too.
        /// </summary>
        protected virtual AbstractNode CreateStaticSymbolWrap(Symbol symbol, AbstractNode staticSymol) {
            return CreateStaticIconWrap(symbol.ComplexIndex, staticSymol);
        }

        protected virtual AbstractNode CreateStaticIconWrap(int index, AbstractNode staticIcon) {
            return WrapIcon(staticIcon);
        }

        protected virtual AbstractNode CreateAnimatedSymbolWrap( Symbol symbol, AbstractNode animatedSymbol, string[] animationNames) {
            return CreateAnimatedIconWrap(symbol.ComplexIndex, animatedSymbol, animationNames);
        }

        protected virtual AbstractNode CreateAnimatedIconWrap(int index, AbstractNode animatedIcon, string[] animationNames) {
            var result = WrapIcon(animatedIcon);
            foreach (var actionName in animationNames) {
                CollectActions(result, actionName);
            }
            return result;
        }

        private SoundPlayerNode GetIconSound(ContainerNode soundsScene, string soundId) {
            var soundScene = soundsScene.FindById<AbstractNode>(soundId);
            // A missing sound node gives null, which callers treat as no sound.
            return soundScene == null ? null : soundScene.ExtractSound();
        }

        private void CreateSymbolSound(Symbol symbol, ContainerNode soundsScene, IIconNameConvention nameConvention) {
            var iconSoundName = GetIconSoundName(symbol.Index, nameConvention);
            var iconSound = GetIconSound(soundsScene, iconSoundName);
            // The plain icon's sound is added under its Index only if icon collection did not add
            // one; the symbol's own sound goes under ComplexIndex.
            if (iconSound != null && !_sounds.ContainsKey(symbol.Index)) {
                _sounds.Add(symbol.Index, iconSound);
            }
            var symbolSoundName = GetSymbolSoundName(symbol, nameConvention);
            var symbolSound = GetIconSound(soundsScene, symbolSoundName);
            if (symbolSound != null) {
                _sounds.Add(symbol.ComplexIndex, symbolSound);
            }
        }
    
        /// <summary>
        /// Counts static entries, including super symbols, and gives the same result for every
        /// reel.
        /// </summary>
        public virtual int IconCount(int reelIndex) {
            return _static.Count;
        }

        public virtual AbstractNode Icon(int iconIndex, bool animated, int reelIndex = 0) {
            var result = GetIcon(iconIndex, animated);
            if (result != null)
                return result;
            // Falls back to the super symbol: if index 5 has no node and the first symbol with
            // Index 5 has ComplexIndex 105, the node stored under 105 is returned; no match gives
            // null.
            var symbolIndex = GetSymbolIndex(iconIndex);
            return symbolIndex >= 0 ? GetIcon( symbolIndex, animated ) : null;
        }

        AbstractNode GetIcon( int iconIndex, bool animated ) {
            AbstractNode result;
            // Static and animated nodes live in separate tables, so an icon may have one without
            // the other, and a miss returns null.
            if ( animated )
                _animated.TryGetValue( iconIndex, out result );
            else
                _static.TryGetValue( iconIndex, out result );
            return result;
        }

        int GetSymbolIndex( int iconIndex ) {
            var symbol = Symbols.FirstOrDefault(symbol1 => (symbol1.Index == iconIndex));
            // Only the first symbol with a matching Index counts; -1 marks no symbol.
            return symbol != null ? symbol.ComplexIndex : -1;
        }

        public SoundPlayerNode GetIconSound( int iconIndex ) {
            SoundPlayerNode result;
            _sounds.TryGetValue(iconIndex, out result);
            return result;
        }

        // The reels engine's icon model hands out its nodes as components and its sounds wrapped.
        Evtero.Components.GameComponent IIconModel.Icon(int iconIndex, bool animated, int reelIndex) => Icon(iconIndex, animated, reelIndex);

        /// <summary>
        /// A missing sound stays null instead of being wrapped.
        /// </summary>
        ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper IIconModel.GetIconSound(int iconIndex) {
            var sound = GetIconSound(iconIndex);
            return sound != null ? ReelsEngine.V2ToV3Migration.SoundPlayerWrapperBuilder.ToSoundWrapper(sound) : null;
        }
    }
}
