/*
 * Supplies a reel engine with the icon at each enumeration index on each reel while keeping
 * multi-cell long icons whole. An index resolves first to its win tape icon if a line is mapped to
 * it, then to a per-reel override map, then to the spun-reels row picked by index modulo row
 * count. GetNext first scans a window of indices from the requested one and stamps the first long
 * icon that fits into the map as icon*100 + part. Win positions arrive line by line, and once a
 * reel has all of its lines the map around its win runs is corrected.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Core.Icons {
    public class LongIconEnumerator : IIconEnumerator {
        readonly int _windowSize;
        protected readonly Dictionary<uint, int>[] _map;

        List<List<int>> initialReels;

        List<List<int>> spinedReels;

        int[] reelMask;

        int fullReelMask;

        protected int reelCount;

        protected int lineCount;

        protected int[][] winTapes;

        protected uint[][] mappedWinIndex;

        protected List<IconDescr> longIcons;

        public LongIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons) {
            reelMask = new int[reelCount];
            // One bit per line: 3 lines give 0b111 = 7, reached when every line of a reel has a
            // mapped win index.
            fullReelMask = (1 << lineCount) - 1;
            this.reelCount = reelCount;
            this.lineCount = lineCount;
            this.longIcons = longIcons;
            winTapes = new int[reelCount][];
            mappedWinIndex = new uint[reelCount][];
            // The window spans the longest long icon; Max throws on an empty sequence, so at least
            // one long icon is required.
            _windowSize = longIcons.Select(longIcon => longIcon.Length).Max();
            _map = new Dictionary<uint, int>[ reelCount ];
            for ( var i = 0 ; i < reelCount ; i++ ) {
                _map[ i ] = new Dictionary<uint, int>();
            }
        }

        public virtual void SetInitialReels(List<List<int>> initialReels) {
            this.initialReels = initialReels;
            for (int rc = 0; rc < reelCount; rc++) {
                for (int lc = 0; lc < lineCount; lc++) {
                    // initialReels is indexed [row][reel] and read bottom-up: with 3 lines, index
                    // 0 takes row 2 and index 2 takes row 0.
                    _map[ rc ][ (uint) lc ] = initialReels[ lineCount - lc - 1 ][ rc ];
                }
            }
        }

        public virtual void SetSpinedReels(List<List<int>> spinedReels) {
            this.spinedReels = spinedReels;
        }

        /// <summary>
        /// Stamping the window first lets a long icon found by this call decide the returned value;
        /// SetSpinedReels must have run, as resolution reads spinedReels.
        /// </summary>
        public virtual int GetNext(int reelIndex, uint enumerationIndex) {
            var window = GetIconsInWindow(reelIndex, enumerationIndex);
            MapLongIcons(reelIndex, window);
            return GetNextInternal(reelIndex, enumerationIndex);
        }

        public virtual int GetInitial(int reelIndex, uint enumerationId) {
            return GetNext(reelIndex, enumerationId);
        }

        public virtual void SetWinTapes(int reel, IEnumerable<int> tapes) {
            winTapes[reel] = tapes.ToArray();
        }

        public virtual void SetWinIndex(int reel, int line, int winIndex) {
            if (winTapes[reel] == null) winTapes[reel] = new int[lineCount];
            winTapes[reel][line] = winIndex;
        }

        public virtual void SetMappedWinIndex(int reel, int line, uint enumerationId) {
            reelMask[reel] |= 1 << line;
            if (mappedWinIndex[reel] == null) mappedWinIndex[reel] = new uint[lineCount];
            mappedWinIndex[reel][line] = enumerationId;

            if (_map[reel].ContainsKey(enumerationId)) {
                var symbolInMap = _map[ reel ][ enumerationId ];
                // A win now owns this index, so the old entry becomes the first non-long icon from
                // spinedReels at or after the index plus the window size. If it was a long-icon
                // part, the following parts lower down are cleared too: 701 at 10 and 702 at 9
                // both go, as 701/100 = 7 is a long icon.
                _map[ reel ][ enumerationId ] = GetNearestNotLongIcon(reel, enumerationId + (uint) _windowSize);
                while ( IsLongIcon( symbolInMap / 100 ) && _map[ reel ].ContainsKey( --enumerationId ) && _map[ reel ][ enumerationId ] == ++symbolInMap ) {
                    _map[ reel ][ enumerationId ] = GetNearestNotLongIcon(reel, enumerationId + (uint) _windowSize);
                }
            }

            if (reelMask[reel] == fullReelMask) {
                reelMask[reel] = 0;
                CorrectLongWinIcons(reel);
            }
        }

        private int TryGetWinIcon(int reelIndex, uint enumerationIndex, out int icon) {
            int winLine = -1;
            icon = 0;
            if (mappedWinIndex[reelIndex] != null) {
                winLine = System.Array.FindIndex(mappedWinIndex[reelIndex], arg => arg == enumerationIndex);
            }
            if (winLine != -1) icon = winTapes[reelIndex][winLine];
            return winLine;
        }

        private int GetNextInternal(int reelIndex, uint enumerationIndex) {
            if (spinedReels.Count > 0) {
                int winIcon;
                if (TryGetWinIcon(reelIndex, enumerationIndex, out winIcon) != -1) return winIcon;
                if (_map != null && _map[ reelIndex ] != null && _map[ reelIndex ].TryGetValue(enumerationIndex, out winIcon)) return winIcon;
                // Fallback row: with 4 spun rows, index 10 reads row 2; an empty spinedReels or a
                // reel past the row's length yields 0.
                var spinIndex = (int) (enumerationIndex % (ulong) spinedReels.Count);
                if (reelIndex < spinedReels[spinIndex].Count) {
                    return spinedReels[ spinIndex ][ reelIndex ];
                }
            }

            return 0;
        }

        private List<KeyValuePair<uint, int>> GetIconsInWindow(int reelNum, uint curEnumerationIndex) {
            List<KeyValuePair<uint, int>> icons = new List<KeyValuePair<uint, int>>();
            for (uint index = curEnumerationIndex; index < curEnumerationIndex + _windowSize; index++) {
                // Inserting at the front leaves the window in descending index order: start 5 with
                // size 3 gives keys 7, 6, 5, so the requested index is last.
                icons.Insert(0, new KeyValuePair<uint, int>(index, GetNextInternal(reelNum, index)));
            }

            return icons;
        }

        private bool CheckLongIcon(List<KeyValuePair<uint, int>> window, IconDescr iconDescr) {
            var longIcon = true;
            for (int j = 0; j < iconDescr.Length && longIcon; j++) {
                longIcon = window[j].Value == iconDescr.IconIndex;
            }
            return longIcon;
        }

        private bool CheckAndCorrect(List<KeyValuePair<uint, int>> window, int reelIndex, IconDescr iconDescr) {
            if (CheckLongIcon(window, iconDescr)) return true;
            // Otherwise the bottom is tried: if the requested index holds the icon, the lowest
            // Length entries of this window copy are overwritten with it, failing at the first win
            // index.
            var longIcon = window.Last().Value == iconDescr.IconIndex;
            for (int j = 0; j < iconDescr.Length && longIcon; j++) {
                var index = j;
                if (TryGetWinIcon(reelIndex, window[window.Count - 1 - index].Key, out var winIcon) == -1) {
                    var pair = window[window.Count - 1 - index];
                    window[window.Count - 1 - index] = new KeyValuePair<uint, int>(pair.Key, iconDescr.IconIndex);
                }
                else longIcon = false;
            }
            return longIcon;
        }

        private void MapLongIcons(int reelIndex, List<KeyValuePair<uint, int>> window) {
            foreach (var longIcon in longIcons) {
                // Offset 0 selects the top segment when it already matches; otherwise it selects
                // the bottom Length entries that CheckAndCorrect filled.
                var offset = CheckLongIcon(window, longIcon) ? 0 : window.Count - longIcon.Length;
                if (CheckAndCorrect(window, reelIndex, longIcon)) {
                    for (int i = 0; i < longIcon.Length; i++) {
                        // Parts count down the indices: icon 7 of length 3 over keys 7, 6, 5
                        // stores 701, 702, 703, and a win line on any of them gets the same value
                        // in its tape.
                        _map[ reelIndex ][ window[offset + i].Key ] = window[offset + i].Value * 100 + i + 1;
                        int index;
                        if ((index = TryGetWinIcon(reelIndex, window[offset + i].Key, out _)) != -1) {
                            winTapes[ reelIndex ][ index ] = window[offset + i].Value * 100 + i + 1;
                        }
                    }
                    break;
                }
            }
        }

        private bool IsLongIcon(int icon) {
            for (int i = 0; i < longIcons.Count; i++) {
                if (icon == longIcons[ i ].IconIndex) return true;
            }
            return false;
        }

        private int GetNearestNotLongIcon(int reelIndex, uint enumerationIndex) {
            int spinIndex;

            // Scans rows upward, wrapping modulo the row count, and loops until the reel holds a
            // non-long icon, so spinedReels must be non-empty and contain one.
            do {
                spinIndex = (int) (enumerationIndex % (ulong) spinedReels.Count);
                enumerationIndex++;
            } while (IsLongIcon(spinedReels[ spinIndex ][ reelIndex ]));

            return spinedReels[ spinIndex ][ reelIndex ];
        }

        protected virtual void CorrectLongWinIcons(int reel) {
            for (int iconIndex = 0; iconIndex < longIcons.Count; iconIndex++) {
                CheckAndCorrectTailLongWinIcon(reel, longIcons[ iconIndex ]);
                CheckAndCorrectHeadLongWinIcon(reel, longIcons[ iconIndex ]);
            }
        }

        private void CheckAndCorrectHeadLongWinIcon(int reel, IconDescr iconDescr) {
            int headCount = 0,
                tailCount = 0;

            // Counts the run of the icon from the top line down; a run longer than the icon is cut
            // by one icon length.
            for ( var lc = lineCount - 1; lc >= 0 ; lc-- ) {
                if ( winTapes[ reel ][ lc ] != iconDescr.IconIndex ) break;
                headCount++;
            }

            if (headCount > iconDescr.Length) {
                headCount -= iconDescr.Length;
            }

            if (headCount > 0) {
                var lastWinIndex = mappedWinIndex[ reel ][ lineCount - 1 ];
                uint i = 0;
                for (; i < iconDescr.Length - headCount; i++) {
                    if ( _map[ reel ].ContainsKey( lastWinIndex - i - 1 ) )
                        for ( var j = 0; j < longIcons.Count; ++j ) {
                            // If an overwritten slot held part 1 of a long icon, tailCount is how
                            // many of its parts lie past the filled range: length 3, run 1 and
                            // lastWinIndex 20 fill 19 and 18, so a length-4 icon starting at 19
                            // gives 4 - 2 = 2, and 17 and 16 are replaced.
                            if ( _map[ reel ][lastWinIndex - i - 1] == longIcons[ j ].IconIndex * 100 + 1 ) {
                                tailCount = longIcons[ j ].Length - (iconDescr.Length - headCount - (int)i);
                                break;
                            }
                        }
                    _map[reel][lastWinIndex - i - 1] = iconDescr.IconIndex;
                }

                if ( tailCount > 0 ) {
                    for ( uint j = 0; j < tailCount; j++ ) {
                        _map[ reel ][ lastWinIndex - (uint) (iconDescr.Length - headCount) - j - 1 ] = GetNearestNotLongIcon(reel, lastWinIndex + j);
                    }
                }
            }
        }

        private void CheckAndCorrectTailLongWinIcon( int reel, IconDescr iconDescr ) {
            int count = 0;

            for ( int lc = 0; lc < lineCount; lc++ ) {
                if ( winTapes[ reel ][ lc ] != iconDescr.IconIndex ) break;
                count++;
            }

            if ( count > iconDescr.Length ) {
                count -= iconDescr.Length;
            }

            if ( count > 0 ) {
                uint firstWinIndex = mappedWinIndex[ reel ][ 0 ];
                // Mirrors the head case from the first line upward: a length-3 icon with a run of
                // 1 and first win index 30 writes the raw icon at 31 and 32.
                for ( uint i = 0; i < iconDescr.Length - count; i++ ) {
                    _map[ reel ][ firstWinIndex + i + 1 ] = iconDescr.IconIndex;
                }
            }
        }
    }
}
