namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Board builder naming convention
    /// </summary>
    public interface IDanceBoardNameConvention
    {
        /// <summary>
        /// Point root node naming pattern
        /// </summary>
        string PointPivotNamePattern { get; }

        /// <summary>
        /// Point tile naming pattern
        /// </summary>
        string PointTileNamePattern { get; }

        /// <summary>
        /// Character naming pattern
        /// </summary>
        string CharacterNamePattern { get; }

        /// <summary>
        /// Board root naming pattern
        /// </summary>
        string RootBoardName { get; }

        /// <summary>
        /// Suffix of upgraded asset name
        /// </summary>
        string UpgradeSuffix { get; }
    }
}
