/*
 * Collects the fixed keys and ids the machine shares: condition names, dance-board feature id
 * groups, cube progress ids and icon ids, plus lookup tables derived from them. The mappings send
 * each cube-family icon to its sticky variant and are built once, when the type loads, from ranges
 * of ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212Constants
    {
        /// <summary>
        /// These two strings are condition-provider keys, and Slot212ConditionProviderComponent
        /// registers conditions under them.
        /// </summary>
        public static string DanceBoardEventsHandledCondition = "DanceBoardEventsHandledCondition";

        public static string DisableSpinButtonCondition = "DisableSpinButtonCondition";
        
        public const int RegularEngineIndex = 0;
        
        public static readonly int[] DanceBoardMultiplierFeatureIds = {2, 8};
        public static readonly int[] DanceBoardWildReelFeatureIds = { 1, 7 };

        public static readonly int[] DanceBoardRespinFeatureIds = {3, 9};

        public static readonly int[] DanceBoardBonusGameFeatureIds = { 0, 4, 5, 6, 10, 11 };

        public const int BlueCubeProgressId = 4;
        
        public const int RedCubeProgressId = 5;

        /// <summary>
        /// Enumerable.Range(2, 9) gives nine ids, 2 through 10.
        /// </summary>
        public static readonly IList<int> RegularIcons = Enumerable.Range(2, 9).ToList();

        /// <summary>
        /// The alt icon that lands with the special icons' animations: the one id between the regular icons (2 to 10)
        /// and the special ones (12 to 31) that no other constant names (invented: no file gives it).
        /// </summary>
        public const int AltIconIndex = 11;

        public const int BlueCubeIconId = 34;

        public const int RedCubeIconId = 35;

        public const int BlankIconId = 36;
        
        public const int BlueCubeStickyIconId = 37;
        
        public const int RedCubeStickyIconId = 38;

        public static readonly IDictionary<int, int> CubeIconsMapping = new Dictionary<int, int>
        {
            {BlueCubeIconId, BlueCubeStickyIconId},
            {RedCubeIconId, RedCubeStickyIconId}
        };

        public static readonly IDictionary<int, int> StickyIconsOverlayMapping = new Dictionary<int, int>
        {
            { BlueCubeIconId, 0 },
            { RedCubeIconId, 1 },
        };

        /// <summary>
        /// Range(12, 10) covers 12 through 21, each mapped to the blue sticky id 37; the red table
        /// below does the same for 22 through 31 with 38.
        /// </summary>
        public static readonly IDictionary<int, int> BlueCubeIconsMapping = Enumerable
            .Range(12, 10)
            .ToDictionary(k => k, v => BlueCubeStickyIconId);

        public static readonly IDictionary<int, int> RedCubeIconsMapping = Enumerable
            .Range(22, 10)
            .ToDictionary(k => k, v => RedCubeStickyIconId);

        /// <summary>
        /// Merges the three tables into one lookup: 12–21 and 34 map to 37, and 22–31 and 35 map to
        /// 38. ToDictionary throws on a repeated key, so any range added here must not overlap the
        /// existing ones.
        /// </summary>
        public static readonly IDictionary<int, int> StickyIconsMapping =  BlueCubeIconsMapping
            .Concat(RedCubeIconsMapping)
            .Concat(CubeIconsMapping)
            .ToDictionary(k => k.Key, k => k.Value);
    }
}
