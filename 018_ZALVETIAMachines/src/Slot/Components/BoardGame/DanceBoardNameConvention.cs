/*
 * Names used to find dance board nodes, each with a default. The patterns hold a {0} slot for an
 * index: filled with 3, the default tile pattern reads point_3_tile. The other two are a root
 * board name and a suffix for upgraded versions.
 */
namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class DanceBoardNameConvention : IDanceBoardNameConvention
    {
        public DanceBoardNameConvention(
            string pointPivotNamePattern = "point_{0}_pivot",
            string pointTileNamePattern = "point_{0}_tile",
            string characterNamePattern = "char_{0}",
            string rootBoardName = "board_preview",
            string upgradeSuffix = "_upgraded")
        {
            PointPivotNamePattern = pointPivotNamePattern;
            PointTileNamePattern = pointTileNamePattern;
            CharacterNamePattern = characterNamePattern;
            RootBoardName = rootBoardName;
            UpgradeSuffix = upgradeSuffix;
        }

        public string PointPivotNamePattern { get; }

        public string PointTileNamePattern { get; }

        public string CharacterNamePattern { get; }

        public string RootBoardName { get; }

        public string UpgradeSuffix { get; }
    }
}
