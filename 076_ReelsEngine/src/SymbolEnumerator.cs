/*
 * Turns spun reels and externally placed winning windows into the icon ids drawn at each
 * enumeration index of each reel, collapsing runs of a super symbol's base icon into one
 * multi-cell symbol. SetSpinedReels must come first: it keeps a raw copy of the reels and a copy
 * in which full super symbols are collapsed. SetMappedWinIndex then records where each window cell
 * lands. Once every line of a group's stop reel is mapped, it caches the group's shared base
 * index, and MapWinSymbols collapses the window's super symbols and pushes cut-off parts into
 * top-correction tapes or SymbolPlacementSystem. GetNext answers queries from these tables in
 * order.
 */
using ReelsEngine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    public class SymbolEnumerator : IIconEnumerator,ISymbolPlacementSystemAware,IEntityCacheSystemAware
    {
        readonly int _reelCount;

        readonly int _lineCount;

        /// <summary>
        /// Super symbols keyed by their base icon Index, each array sorted with SymbolComparer; a
        /// tape value found here is a candidate for collapsing.
        /// </summary>
        readonly IDictionary<int, Symbol[]> _symbols;

        /// <summary>
        /// The caller's list itself; the constructor only reads a ToArray snapshot of it.
        /// </summary>
        readonly List<Symbol> _syperSymbols;

        readonly int _symbolReelsCount;

        /// <summary>
        /// Lowest and highest reel of each reel group; collapsing scans only this range, and a run
        /// is never widened past the group's highest reel.
        /// </summary>
        readonly int[] _firstSymbolReel;

        readonly int[] _lastSymbolReel;

        /// <summary>
        /// Last reel listed in each group, not necessarily its highest; mapping the final line of
        /// this reel triggers the group's collapse.
        /// </summary>
        readonly int[] _stopSymbolsReel;

        /// <summary>
        /// Reel index lists that super symbols may span; by default each reel forms its own group.
        /// </summary>
        readonly int[][] _symbolReels;

        /// <summary>
        /// Spun reels as given, kept unmodified so the correction passes can compare neighbouring
        /// raw icons.
        /// </summary>
        private int[][] _originalReels;

        /// <summary>
        /// Spun reels with full super symbols collapsed by MapFullSymbols; GetNext reads from it by
        /// modulo.
        /// </summary>
        private int[][] _spinedReels;

        /// <summary>
        /// Icons of the winning window, indexed [reel][line]; -1 marks cells covered by a collapsed
        /// symbol and so not drawn.
        /// </summary>
        readonly int[][] _winTapes;

        /// <summary>
        /// Enumeration index at which each window cell appears; uint.MaxValue means the cell has
        /// not been placed yet.
        /// </summary>
        readonly uint[][] _mappedWinIndex;

        /// <summary>
        /// Per reel, one bit for each line whose enumeration index has been set since the group
        /// last collapsed.
        /// </summary>
        readonly int[] _mappedLinesMask;

        /// <summary>
        /// Bits 0 to lineCount-1 set; a reel is complete when its mask contains all of them.
        /// </summary>
        readonly int _allLinesMask;

        /// <summary>
        /// Per reel, the base enumeration index of its group's window, from which top and bottom
        /// correction indices are counted.
        /// </summary>
        readonly uint[] _enumerationCache;

        /// <summary>
        /// Icons for rows above the window that belong to a super symbol cut by the window's top
        /// edge, indexed [reel][row].
        /// </summary>
        readonly int[][] _topCorrectionTapes;

        /// <summary>
        /// Enumeration index of each top-correction cell; GetNext checks these after the win cells.
        /// </summary>
        readonly uint[][] _mappedTopCorrectionIndex;

        /// <summary>
        /// Enumeration indices below the base already claimed by a cut super symbol, so the bottom
        /// extension pass skips them.
        /// </summary>
        readonly uint[][] _mappedBottomCorrectionIndex;
        /// <summary>
        /// Marks a cell whose icon is drawn by a neighbouring multi-cell symbol; its value equals
        /// the not-found result of Array.FindIndex, which GetNext relies on.
        /// </summary>
        const int NonDrawableIconId = -1;

        /// <summary>
        /// Given a reel index, yields the icon that replaces raw reel cells where a super symbol
        /// continues past the corrected area.
        /// </summary>
        protected readonly Func<int, int> _correctFunction;

        public SymbolPlacementSystem SymbolPlacementSystem { get; set; }
        public EntityCacheMappingSystem EntityCacheMappingSystem { get; set; }
        public int[][] OriginalReels
        {
            get { return _originalReels; }
        }
        public int ReelCount
        {
            get { return _reelCount; }
        }

        public int LineCount
        {
            get { return _lineCount; }
        }

        public int[][] WinTapes
        {
            get { return _winTapes; }
        }

        protected uint[] EnumerationCache
        {
            get { return _enumerationCache; }
        }

        protected uint[][] MappedBottomCorrectionIndex
        {
            get { return _mappedBottomCorrectionIndex; }
        }

        protected uint[][] MappedTopCorrectionIndex
        {
            get { return _mappedTopCorrectionIndex; }
        }

        protected uint[][] MappedWinIndex
        {
            get { return _mappedWinIndex; }
        }

        protected int[][] TopCorrectionTapes
        {
            get { return _topCorrectionTapes; }
        }

        protected int[][] SpinedReels
        {
            get { return _spinedReels; }
        }

        /// <summary>
        /// Builds the super-symbol lookup and per-group reel bounds, then allocates window and
        /// correction tables filled with their empty markers; reels and windows are supplied later.
        /// </summary>
        public SymbolEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels=null)
        {
            _reelCount = reelCount;

            _lineCount = lineCount;

            _syperSymbols = symbols;

            Dictionary<int, List<Symbol>> symbolsByIndex = new Dictionary<int, List<Symbol>>();

            // Groups symbols sharing a base Index so several sizes of one icon can be tried.
            foreach (var symbol in symbols.ToArray())
            {
                if (!symbolsByIndex.TryGetValue(symbol.Index, out var sameIndexSymbols))
                {
                    sameIndexSymbols = new List<Symbol>();
                    symbolsByIndex[symbol.Index] = sameIndexSymbols;
                }
                sameIndexSymbols.Add(symbol);
            }

            var symbolComparer = new SymbolComparer();

            _symbols = new Dictionary<int, Symbol[]>(symbolsByIndex.Count);
            foreach (var kvp in symbolsByIndex)
            {
                // Sorting fixes the order in which sizes are tried: MapFullSymbols takes the first
                // that fits and MapWinSymbols the first with a matching width.
                kvp.Value.Sort(symbolComparer);
                _symbols[kvp.Key] = kvp.Value.ToArray();
            }

            _correctFunction = correctFunction;

            // Without explicit groups each reel is its own group, e.g. three reels give
            // {0},{1},{2}, so no symbol spans reels.
            if (symbolReels == null)
            {
                symbolReels = new int[_reelCount][];
                for (int i = 0; i < reelCount; i++)
                {
                    symbolReels[i] = new[] { i };
                }
            }

            _symbolReelsCount = symbolReels.Length;
            _firstSymbolReel = new int[symbolReels.Length];
            _lastSymbolReel = new int[symbolReels.Length];
            _stopSymbolsReel = new int[symbolReels.Length];

            for (int i = 0; i < symbolReels.Length; i++)
            {
                // Min and Max throw on an empty sequence, so every group needs at least one reel.
                _firstSymbolReel[i] = symbolReels[i].Min();
                _lastSymbolReel[i] = symbolReels[i].Max();
                _stopSymbolsReel[i] = symbolReels[i].Last();
            }

            _symbolReels = symbolReels;

            _enumerationCache = new uint[_reelCount];

            _winTapes = CreateArray(reelCount, lineCount, NonDrawableIconId);
            _mappedWinIndex = CreateArray(reelCount, lineCount, uint.MaxValue);

            _mappedLinesMask = new int[_reelCount];

            // For lineCount 3 this yields binary 111, i.e. 7.
            for (int i = 0; i < _lineCount; i++)
            {
                _allLinesMask |= (1 << i);
            }

            _topCorrectionTapes = CreateArray(reelCount, lineCount, NonDrawableIconId);
            _mappedTopCorrectionIndex = CreateArray(reelCount, lineCount, uint.MaxValue);
            _mappedBottomCorrectionIndex = CreateArray(reelCount, lineCount, uint.MaxValue);
        }

        /// <summary>
        /// Loads the window icons. A list whose count differs from the reel count is taken as
        /// line-major and transposed first.
        /// </summary>
        public virtual void SetInitialReels(List<List<int>> initialReels)
        {
            // E.g. with 5 reels, a list of 3 rows of 5 icons becomes 5 lists of 3.
            if (initialReels.Count != _winTapes.Length)
            {
                initialReels = ToReelLine(initialReels);
            }

            for (int i = 0; i < _reelCount; i++)
            {
                for (int j = 0; j < _lineCount; j++)
                {
                    _winTapes[i][j] = initialReels[i][j];
                }
            }
        }

        /// <summary>
        /// Must run before GetNext or SetMappedWinIndex read the reels.
        /// </summary>
        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            if (spinedReels.Count != _winTapes.Length)
            {
                spinedReels = ToReelLine(spinedReels);
            }
            // Two separate arrays: _spinedReels is rewritten in place by MapFullSymbols, while
            // _originalReels keeps the raw icons for the correction passes.
            _spinedReels = ToArray(spinedReels);
            _originalReels = ToArray(spinedReels); 

            MapFullSymbols(_spinedReels);
        }

        /// <summary>
        /// Resolves an enumeration index in three steps: a placed window cell wins, then a
        /// top-correction cell, otherwise the collapsed spun reel at that index modulo its length.
        /// </summary>
        public virtual int GetNext(int reelIndex, uint enumerationIndex)
        { 
            int lineIndex = Array.FindIndex(_mappedWinIndex[reelIndex], arg => arg == enumerationIndex);
            // FindIndex yields -1 when nothing matches, the same value as NonDrawableIconId.
            if (lineIndex != NonDrawableIconId)
                return _winTapes[reelIndex][lineIndex];

            lineIndex = Array.FindIndex(_mappedTopCorrectionIndex[reelIndex], arg => arg == enumerationIndex);
            if (lineIndex != NonDrawableIconId)
                return _topCorrectionTapes[reelIndex][lineIndex];

            // E.g. a reel of 20 icons and index 45 gives position 5.
            lineIndex = (int)(enumerationIndex % _spinedReels[reelIndex].Length);
            return _spinedReels[reelIndex][lineIndex];
        }

        public int GetInitial(int reelIndex, uint enumerationIndex)
        {
            return GetNext(reelIndex, enumerationIndex);
        }

        public virtual void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Replaces the reel's whole row; the new array's length comes from the sequence, not
            // from lineCount.
            _winTapes[reel] = tapes.ToArray();
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            _winTapes[reel][line] = winIndex;
        }

        /// <summary>
        /// Records where a window cell lands. When a group's stop reel has all its lines recorded,
        /// the group's masks are reset, its base index cached and its super symbols collapsed; a
        /// reel that is no group's stop reel only updates its mask.
        /// </summary>
        public virtual void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            _mappedWinIndex[reel][line] = enumerationId;

            for (int symRee = 0; symRee < _symbolReelsCount; symRee++)
            {
                _mappedLinesMask[reel] |= (1 << line);

                // Only the group's stop reel can finish it; a stop reel still missing lines ends
                // the call.
                if (reel != _stopSymbolsReel[symRee]) continue;

                if ((_mappedLinesMask[reel] & _allLinesMask) != _allLinesMask)
                    return;

                foreach (int reelIndex in _symbolReels[symRee])
                {
                    // Clearing the masks lets the next window for this group be collected from
                    // scratch.
                    _mappedLinesMask[reelIndex] = 0;
                }

                foreach (int reelIndex in _symbolReels[symRee])
                {
                    _enumerationCache[reelIndex] = (uint)(enumerationId - (_lineCount - line));
                }

                MapWinSymbols(symRee);

                return;
            }
        }

        /// <summary>
        /// Collapses super symbols in one group's window. Each run of a base icon is measured,
        /// matched to a symbol of that width, and handled by how much of the symbol's height fits;
        /// then two passes extend correction above and below where the raw reels continue the same
        /// icon.
        /// </summary>
        protected virtual void MapWinSymbols(int symbolReels)
        {
            int fistReel = _firstSymbolReel[symbolReels];
            int lastReel = _lastSymbolReel[symbolReels];

            int topShiftMax = 0;
            int bottomShiftMax = 0;

            for (int lineIndex = 0; lineIndex < _lineCount; lineIndex++)
            {
                for (int reelIndex = fistReel; reelIndex <= lastReel; reelIndex++)
                {
                    if (_winTapes[reelIndex][lineIndex] == NonDrawableIconId)
                        continue;
                    _symbols.TryGetValue(_winTapes[reelIndex][lineIndex], out var symbols);
                    if (symbols == null)
                        continue;
                    // Width counts equal icons to the right within the group, e.g. the same icon
                    // on reels 1 to 3 gives 3.
                    int width = 1;
                    while (reelIndex + width <= lastReel && _winTapes[reelIndex][lineIndex] == _winTapes[reelIndex + width][lineIndex])
                    {
                        width++;
                    }

                    // With no symbol of exactly this width, the run stays as plain icons.
                    var symbol = symbols.FirstOrDefault(s => s.Width == width);
                    if (symbol == null)
                        continue;
                    // Clears the run row by row downward while the next row repeats the base icon
                    // across the full width; height ends as the number of rows cleared.
                    int height = 0;
                    do
                    {
                        for (int i = reelIndex; i < reelIndex + width; i++)
                        {
                            _winTapes[i][lineIndex + height] = NonDrawableIconId;
                        }

                        height++;
                    }
                    while (lineIndex + height < _lineCount && Enumerable.Range(reelIndex, width).All(r => _winTapes[r][lineIndex + height] == symbol.Index));

                    // topShift is the number of symbol rows the run lacks, e.g. Height 3 over a
                    // 1-row run gives 2; zero or less means the symbol fits inside the run.
                    var topShift = symbol.Height - height;
                    if (topShift <= 0)
                    {
                        // The whole symbol is drawn from its top-left cell.
                        _winTapes[reelIndex][lineIndex] = symbol.ComplexIndex;

                        MapCache(reelIndex, lineIndex, symbol);


                        // Rows beyond the symbol's height get the base icon back so a later line
                        // can start another symbol, e.g. Height 2 on a 3-row run restores the
                        // third row.
                        for (int j = topShift; j < 0; j++)
                        {
                            for (int i = reelIndex; i < reelIndex + width; i++)
                            {
                                _winTapes[i][lineIndex + height + j] = symbol.Index;
                            }
                        }
                    }
                    else if (lineIndex == 0)
                    {
                        // The run starts at the window's top, so the missing rows go into the
                        // top-correction tape, with the symbol id on row topShift-1, the last of
                        // the missing rows.
                        topShiftMax = Math.Max(topShiftMax, topShift);

                        Fill(_topCorrectionTapes, reelIndex, 0, topShift, symbol.Width, NonDrawableIconId);
                        _topCorrectionTapes[reelIndex][topShift - 1] = symbol.ComplexIndex;

                        for (int i = reelIndex; i < reelIndex + width; i++)
                        {
                            for (int j = 0; j < topShift; j++)
                            {
                                // E.g. base 99 and lineCount 3: rows 0 and 1 map to indices 103
                                // and 104.
                                uint mappedIndex = (uint)(_enumerationCache[i] + (j + 1) + _lineCount);
                                _mappedTopCorrectionIndex[i][j] = mappedIndex;
                            }
                        }
                        // A negative line anchors the symbol's cache entries above the window.
                        MapCache(reelIndex, -topShift, symbol); 
                    }
                    else
                    {
                        // A run starting lower in the window lacks rows counted downward from the
                        // base index; those indices are recorded and marked not drawable.
                        bottomShiftMax = Math.Max(bottomShiftMax, topShift);
                        _winTapes[reelIndex][lineIndex] = symbol.ComplexIndex;

                        for (int i = reelIndex; i < reelIndex + width; i++)
                        {
                            for (int j = 0; j < topShift; j++)
                            {
                                // E.g. base 99 and topShift 2 mark indices 99 and 98.
                                var mappedIndex = (uint)(_enumerationCache[i] - j);
                                _mappedBottomCorrectionIndex[i][j] = mappedIndex;

                                SymbolPlacementSystem.SetDrawableId(NonDrawableIconId, i, mappedIndex);
                            }
                        }

                        MapCache(reelIndex, lineIndex, symbol);
                    }
                }
            }

            // Top extension: for each row not already claimed, if the raw reel shows the same
            // super-symbol base icon at that index and the one before it, the row gets the
            // correction icon. Rows below topShiftMax are always checked; after that, checking
            // stops at the first row where no reel extends.
            for (int i = 0; i < _lineCount; i++)
            {
                bool shiftCanExtended = false;

                for (int j = fistReel; j <= lastReel; j++)
                {
                    uint mappedIndex = (uint)(_enumerationCache[j] + (i + 1) + _lineCount);
                    if (_mappedTopCorrectionIndex[j][i] != mappedIndex)
                    {
                        // The modulo wraps the index onto the raw reel, as in GetNext.
                        int prevIndex = (int)((mappedIndex - 1) % _originalReels[j].Length);
                        int prevSymbol = _originalReels[j][prevIndex];

                        int currentIndex = (int)(mappedIndex % _originalReels[j].Length);
                        int currentSymbol = _originalReels[j][currentIndex];

                        if (prevSymbol == currentSymbol && _symbols.ContainsKey(currentSymbol))
                        {
                            _topCorrectionTapes[j][i] = _correctFunction(j);
                            _mappedTopCorrectionIndex[j][i] = mappedIndex;

                            shiftCanExtended = true;
                        }
                    }
                }
                if (i >= topShiftMax && !shiftCanExtended)
                    break;
            }
            // Mirrors the top pass, counting down from the base index, comparing with the
            // following raw icon, and passing the correction icon to SymbolPlacementSystem instead
            // of a tape.
            for (int i = 0; i < _lineCount; i++)
            {
                bool shiftCanExtended = false;

                for (int j = fistReel; j <= lastReel; j++)
                {
                    uint mappedIndex = (uint)(_enumerationCache[j] - i);
                    if (_mappedBottomCorrectionIndex[j][i] != mappedIndex)
                    {
                        int prevIndex = (int)((mappedIndex + 1) % _originalReels[j].Length);
                        int prevSymbol = _originalReels[j][prevIndex];

                        int currentIndex = (int)(mappedIndex % _originalReels[j].Length);
                        int currentSymbol = _originalReels[j][currentIndex];

                        if (prevSymbol == currentSymbol && _symbols.ContainsKey(currentSymbol))
                        {
                            int drawableId = _correctFunction(j);
                            SymbolPlacementSystem.SetDrawableId(drawableId, j, mappedIndex);

                            shiftCanExtended = true;
                        }
                    }
                }
                if (i >= bottomShiftMax && !shiftCanExtended)
                    break;
            }
        }

        /// <summary>
        /// Links every cell of the symbol's Width by Height rectangle to its anchor cell in the
        /// entity cache.
        /// </summary>
        private void MapCache(int reelIndex,int lineIndex, Symbol symbol)
        {
            for (int i = 0; i < symbol.Width; i++)
            {
                for (int j = 0; j < symbol.Height; j++)
                {
                    EntityCacheMappingSystem.Map(reelIndex, lineIndex, reelIndex+i, lineIndex+j);
                }
            }
        }

        /// <summary>
        /// Collapses every full super symbol in the spun reels in place: the first size, in sorted
        /// order, whose rectangle holds only its base icon replaces that rectangle.
        /// </summary>
        private void MapFullSymbols(int[][] reelLines)
        {
            for (int i = 0; i < _symbolReelsCount; i++)
            {
                int firstReel = _firstSymbolReel[i];
                int lastReel = _lastSymbolReel[i];

                for (int reel = firstReel; reel <= lastReel; reel++)
                {
                    for (int line = 0; line < reelLines[reel].Length; line++)
                    {
                        _symbols.TryGetValue(reelLines[reel][line], out var symbols);

                        if (symbols == null)
                            continue;

                        foreach (var symbol in symbols)
                        {
                            if (Applicable(symbol, i, reelLines, reel, line))
                            {
                                // Filling with -1 keeps the covered cells from being matched again
                                // as the scan moves on.
                                Fill(reelLines, reel, line, symbol.Height, symbol.Width, NonDrawableIconId);
                                // On spun reels the id sits in the rectangle's bottom-left cell,
                                // unlike the top-left placement in the window.
                                reelLines[reel][line + symbol.Height - 1] = symbol.ComplexIndex;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the rectangle anchored here stays within the group's highest reel and this
        /// reel's length, and every cell holds the base icon.
        /// </summary>
        private bool Applicable(Symbol symbol, int symbolReels, int[][] reelLines, int reelIndex, int lineIndex)
        {
            int maxReelIndex = reelIndex + symbol.Width - 1;
            if (maxReelIndex > _lastSymbolReel[symbolReels])
                return false;

            int maxLineIndex = lineIndex + symbol.Height - 1;
            if (maxLineIndex >= reelLines[reelIndex].Length)
                return false;

            for (int i = reelIndex; i <= maxReelIndex; i++)
            {
                for (int j = lineIndex; j <= maxLineIndex; j++)
                {
                    if (reelLines[i][j] != symbol.Index)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets a rectangle of width reels from reelIndex and height lines from lineIndex, both
        /// ends exclusive.
        /// </summary>
        private void Fill(int[][] reels, int reelIndex, int lineIndex, int height, int width, int value)
        {
            int maxLineIndex = lineIndex + height;
            int maxReelIndex = reelIndex + width;
            for (int i = reelIndex; i < maxReelIndex; i++)
            {
                for (int j = lineIndex; j < maxLineIndex; j++)
                {
                    reels[i][j] = value;
                }
            }
        }

        /// <summary>
        /// Transposes a line-major list into reel-major lists; the first row's count sets the reel
        /// count, so an empty input throws.
        /// </summary>
        protected static List<List<int>> ToReelLine(List<List<int>> lineReel)
        {
            List<List<int>> reelLines = new List<List<int>>(lineReel[0].Count);
            for (int reelIndex = 0; reelIndex < lineReel[0].Count; reelIndex++)
            {
                List<int> winTapes = new List<int>(lineReel.Count);
                for (int line = 0; line < lineReel.Count; line++)
                {
                    winTapes.Add(lineReel[line][reelIndex]);
                    
                }
                reelLines.Add(winTapes);
            }
            return reelLines;
        }

        /// <summary>
        /// Copies each row into a new array.
        /// </summary>
        private static int[][] ToArray(List<List<int>> reelLines)
        {
            int[][] result = new int[reelLines.Count][];
            for (int i = 0; i < reelLines.Count; i++)
            {
                result[i] = reelLines[i].ToArray();
            }
            return result;
        }

        /// <summary>
        /// Allocates a jagged [reel][line] array with every cell set to defaultValue.
        /// </summary>
        private static T[][] CreateArray<T>(int reelCount, int lineCount, T defaultValue)
        {
            var array = new T[reelCount][];

            for (int i = 0; i < reelCount; i++)
            {
                array[i] = new T[lineCount];
                for (int j = 0; j < lineCount; j++)
                {
                    array[i][j] = defaultValue;
                }
            }
            return array;
        }
    }
}
