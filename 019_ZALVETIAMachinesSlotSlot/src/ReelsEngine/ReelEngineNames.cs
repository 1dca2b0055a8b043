namespace ReelsEngine
{
    /// <summary>
    /// Names the reels engine's icons go by.
    /// </summary>
    public static class ReelEngineNames
    {
        /// <summary>An icon's default animation: the one its model keeps under the empty name.</summary>
        public const string DefaultStateName = "";
    }
}
