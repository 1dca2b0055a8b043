namespace Slots.Common.RemoteResource.Assets.Model
{
    /// <summary>
    /// The packs of remote assets a feature downloads.
    /// </summary>
    public enum RemoteAssetsType
    {
        InfinityChallengeCommonAssets,
        InfinityBoardAssets,
        InfinitySetInStoneMap,
        FourElementsInfinityFeaturedGame,
        LornetraFeaturedGame,
        OctopusTreasureFeaturedGame
    }
}
