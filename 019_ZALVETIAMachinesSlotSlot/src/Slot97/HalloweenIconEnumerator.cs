using ReelsEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenIconEnumerator : IIconEnumerator
    {
        #region MappedReels
        private class MappedReels
        {
            private readonly int _lineCount;
            /// <summary>
            /// Visible tape of each reel with long icons rewritten: the head cell holds the complex
            /// index and the cells below hold -1, -2 and so on.
            /// </summary>
            private readonly int[][] _reels;
            /// <summary>
            /// Enumeration index of each visible line, per reel.
            /// </summary>
            private readonly uint[][] _enumerationIndexes;
            /// <summary>
            /// Cells of a long icon lying above the window, head first; null when none is cut off.
            /// </summary>
            private readonly int[][] _overflow;
            /// <summary>
            /// Enumeration indexes of the overflow cells, filled on the first line mapped after a
            /// new tape.
            /// </summary>
            private readonly uint[][] _additionalIndexes;
            private readonly List<Symbol> _longIcons;

            public MappedReels(int reelCount, int lineCount, List<Symbol> longIcons)
            {
                _longIcons = longIcons;
                _lineCount = lineCount;
                _reels = new int[reelCount][];
                _enumerationIndexes = new uint[reelCount][];
                _overflow = new int[reelCount][];
                _additionalIndexes = new uint[reelCount][];
            }

            /// <summary>
            /// Looks the index up among the visible lines first, then among the overflow cells;
            /// Int32.MinValue means the index is not mapped.
            /// </summary>
            public int this[int reel, uint enumerationIndex]
            {
                get
                {
                    if (_enumerationIndexes[reel] != null)
                    {
                        var line = Array.IndexOf(_enumerationIndexes[reel], enumerationIndex);
                        if (line >= 0)
                        {
                            return _reels[reel][line];
                        }
                    }

                    if (_additionalIndexes[reel] != null)
                    {
                        var line = Array.IndexOf(_additionalIndexes[reel], enumerationIndex);
                        if (line >= 0)
                        {
                            return _overflow[reel][line];
                        }
                    }

                    return Int32.MinValue;
                }
            }

            public int GetOverflow(int reel)
            {
                // Number of overflow cells, 0 when none.
                return _overflow[reel]?.Length ?? 0;
            }

            /// <summary>
            /// Rewrites each long icon in the tape in place and clears the previous overflow. After
            /// an icon cut off at the top, the search resumes just past its visible cells, e.g.
            /// height 3 with 2 cells above the window resumes at position 1.
            /// </summary>
            public void MapViewReel(int reel, int[] tape)
            {
                _overflow[reel] = null;
                _additionalIndexes[reel] = null;
                foreach (var icon in _longIcons)
                {
                    // For a stack taller than one icon, the next head is searched from one icon
                    // height below the current one.
                    for (int position = Array.IndexOf(tape, icon.Index); position != -1; )
                    {
                        var intersection = MapSymbol(tape, position, icon);
                        var next = position + icon.Height;
                        if (intersection != null)
                        {
                            _overflow[reel] = intersection;
                            next = position + icon.Height - intersection.Length;
                        }
                        position = next < tape.Length ? Array.IndexOf(tape, icon.Index, next) : -1;
                    }
                }
                _reels[reel] = tape;
            }

            /// <summary>
            /// Lines may be mapped in any order; the overflow indexes are derived from whichever
            /// line comes first.
            /// </summary>
            public void MapEnumerationIndex(int reel, int line, uint enumerationIndex)
            {
                if (_enumerationIndexes[reel] == null)
                    _enumerationIndexes[reel] = new uint[_lineCount];
                _enumerationIndexes[reel][line] = enumerationIndex;

                if (_overflow[reel] != null && _additionalIndexes[reel] == null)
                {
                    var length = _overflow[reel].Length;
                    _additionalIndexes[reel] = new uint[length];
                    for (int i = 0; i < length; ++i)
                    {
                        _additionalIndexes[reel][i] = enumerationIndex + (uint)(length + line - i);
                    }
                }
            }

            /// <summary>
            /// Length of the run of value starting at index, 0 if that cell differs.
            /// </summary>
            private static int GetRepeatingCount(int[] tape, int index, int value)
            {
                int i = 0;
                for (int j = index; j < tape.Length; ++j)
                {
                    if (tape[j] != value)
                    {
                        break;
                    }
                    ++i;
                }
                return i;
            }

            /// <summary>
            /// A long icon starting at the top with fewer matching cells than its height is cut
            /// off: the missing cells go to the returned overflow and the visible ones are
            /// renumbered to continue it. Height 3 with 1 visible cell returns [complex, -1] and
            /// sets that cell to -2. Otherwise the head and its tail are written from index on;
            /// with the default resize the tail is clipped at the tape end, and null is returned.
            /// </summary>
            private static int[] MapSymbol(int[] tape, int index, Symbol icon, bool resize = false)
            {
                var repeating = GetRepeatingCount(tape, index, icon.Index);
                if (index == 0 && icon.Height > repeating)
                {
                    int[] result = new int[icon.Height - repeating];
                    result[0] = icon.ComplexIndex;
                    for (int i = 1; i < result.Length; ++i)
                    {
                        result[i] = -i;
                    }

                    for (int i = 0; i < repeating; ++i)
                    {
                        tape[i] = -(icon.Height - repeating + i);
                    }
                    return result;
                }
                else
                {
                    if (index + icon.Height > tape.Length && resize)
                    {
                        Array.Resize(ref tape, index + icon.Height);
                    }

                    tape[index] = icon.ComplexIndex;
                    for (int i = 1; i < icon.Height && (index + i) < tape.Length; ++i)
                    {
                        tape[index + i] = -i;
                    }
                }

                return null;
            }
        }
        #endregion MappedReels

        #region SpinedReels
        private class SpinedReels
        {
            /// <summary>
            /// Looped strip per reel, rotated and then reversed.
            /// </summary>
            private readonly int[][] _reels;
            private readonly int[] _simpleIcons;
            /// <summary>
            /// Enumeration index at which each strip's position 0 starts.
            /// </summary>
            private readonly uint[] _enumerationEdges;

            /// <summary>
            /// Each strip is transposed from rows to reels, and every long icon is stretched over
            /// its height, wrapping around the loop, before the rotation and reversal.
            /// </summary>
            public SpinedReels(IReadOnlyList<List<int>> reels, List<Symbol> longIcons, List<int> simpleIcons)
            {
                _simpleIcons = simpleIcons.ToArray();
                _reels = TransposeReels(reels);
                _enumerationEdges = new uint[_reels.Length];

                foreach (var reel in _reels)
                {
                    foreach (var icon in longIcons)
                    {
                        // The first head is a cell whose cyclic predecessor differs; later ones
                        // are searched from one icon height further on, modulo the strip length.
                        for (int position = FindIndex(reel, icon.Index); position != -1; position = Array.IndexOf(reel, icon.Index, (position + icon.Height) % reel.Length))
                        {
                            StretchSymbol(reel, position, icon);
                        }
                    }

                    PrepareReel(reel);

                    Array.Reverse(reel); // spin is right
                }
            }

            public int this[int reel, uint enumerationIndex]
            {
                get
                {
                    // The offset from the edge wraps around the strip, e.g. length 10, edge 5 and
                    // index 7 read position 2.
                    var line = (int)(((enumerationIndex + _reels[reel].Length - _enumerationEdges[reel])) % _reels[reel].Length);
                    var index = _reels[reel][line];
                    if (index < 0) // it is a long icon
                    {
                        // Tail cells are replaced by a simple icon picked by the index modulo the
                        // simple icon count, so only heads of long icons are returned.
                        return _simpleIcons[enumerationIndex % _simpleIcons.Length];
                    }
                    return index;
                }
            }

            public void SetEnumerationEdge(int reel, uint enumerationIndex, int offset)
            {
                _enumerationEdges[reel] = (uint)(enumerationIndex + offset);
            }

            /// <summary>
            /// Rotates the strip so the first non-negative cell comes first, keeping a wrapped long
            /// icon whole: [-1, -2, 7, C] becomes [7, C, -1, -2]. A strip with no such cell, or one
            /// already starting with it, is left as it is.
            /// </summary>
            private static void PrepareReel(int[] reel)
            {
                var index = Array.FindIndex(reel, x => x >= 0);
                if (index > 0)
                {
                    var temp = new List<int>(reel);
                    for (int i = 0; i < reel.Length; ++i)
                    {
                        reel[i] = temp[(i + index) % reel.Length];
                    }
                }
            }

            private static int FindIndex(int[] reel, int index)
            {
                for (int position = 0; position < reel.Length; ++position)
                {
                    if (reel[position] == index && reel[(position + reel.Length - 1) % reel.Length] != index)
                    {
                        return position;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Writes the head and its tail cells, wrapping past the strip end.
            /// </summary>
            private static void StretchSymbol(int[] reel, int index, Symbol icon)
            {
                reel[index] = icon.ComplexIndex;
                for (int i = 1; i < icon.Height; ++i)
                {
                    reel[(index + i) % reel.Length] = -i;
                }
            }

            /// <summary>
            /// Swaps the two list levels, e.g. 3 lists of 5 give 5 arrays of 3; every inner list
            /// must be at least as long as the first.
            /// </summary>
            public static int[][] TransposeReels(IReadOnlyList<List<int>> reels)
            {
                var result = new int[reels[0].Count][];
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = new int[reels.Count];
                    for (int j = 0; j < result[i].Length; ++j)
                    {
                        result[i][j] = reels[j][i];
                    }
                }
                return result;
            }
        }
        #endregion SpinedReels

        /// <summary>
        /// Null until SetSpinedReels runs.
        /// </summary>
        private SpinedReels _spinedReels;
        private readonly MappedReels _mappedReels;
        private readonly List<Symbol> _longIcons;
        private readonly List<int> _simpleIcons;
        private readonly int _lineCount;

        public HalloweenIconEnumerator(int reelCount, int lineCount, List<Symbol> longIcons, List<int> simpleIcons)
        {
            _lineCount = lineCount;
            _longIcons = longIcons;
            _simpleIcons = simpleIcons;
            _mappedReels = new MappedReels(reelCount, lineCount, longIcons);
        }

        /// <summary>
        /// Maps the starting window top down with indexes from its height to 1, e.g. 3 lines get 3,
        /// 2 and 1, so any overflow above takes 4 and up.
        /// </summary>
        public void SetInitialReels(List<List<int>> initialReels)
        {
            var reels = SpinedReels.TransposeReels(initialReels);
            for (int i = 0; i < reels.Length; ++i)
            {
                _mappedReels.MapViewReel(i, reels[i]);
                for (int j = 0; j < reels[i].Length; ++j)
                {
                    _mappedReels.MapEnumerationIndex(i, j, (uint)(reels[i].Length - j));

                }
            }
        }

        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            _spinedReels = new SpinedReels(spinedReels, _longIcons, _simpleIcons);
        }

        /// <summary>
        /// Mapped cells take priority; any other index reads the spinning strip.
        /// </summary>
        public int GetNext(int reelIndex, uint enumerationIndex)
        {
            var result = _mappedReels[reelIndex, enumerationIndex];
            if (result != Int32.MinValue)
            {
                return result;
            }

            return _spinedReels[reelIndex, enumerationIndex];
        }

        public int GetInitial(int reelIndex, uint enumerationIndex)
        {
            // On the first cell the strip edge is set one past the window and its overflow, e.g. 3
            // lines and 2 overflow cells give edge 6.
            if (enumerationIndex == 0)
            {
                _spinedReels.SetEnumerationEdge(reelIndex, (uint)(_lineCount + 1), _mappedReels.GetOverflow(reelIndex));
            }

            var result = _mappedReels[reelIndex, enumerationIndex];
            if (result != Int32.MinValue)
            {
                return result;
            }

            // Indexes outside the mapped cells yield icon 0.
            return 0;
        }

        /// <summary>
        /// Replaces a reel's visible tape; its lines are then numbered through SetMappedWinIndex.
        /// </summary>
        public void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _mappedReels.MapViewReel(reel, tapes.ToArray());
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            // Only the enumeration-index form below is supported.
            throw new NotSupportedException();
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationIndex)
        {
            _mappedReels.MapEnumerationIndex(reel, line, enumerationIndex);
            if (line == 0)
            {
                _spinedReels.SetEnumerationEdge(reel, enumerationIndex + 1, _mappedReels.GetOverflow(reel));
            }
        }

    }
}
