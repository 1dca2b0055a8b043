namespace ZALVETIA.Machines.Minigame.Fluent.Core.Definition
{
    /// <summary>
    /// IOnAreasDefiner.
    /// </summary>
    public interface IOnAreasDefiner
    {
        /// <summary>
        /// Defines On properties.
        /// </summary>
        /// <param name="areas">params string[]</param>
        /// <returns>Returns IDefiner</returns>
        IDefiner On(params string[] areas);
    }
}
