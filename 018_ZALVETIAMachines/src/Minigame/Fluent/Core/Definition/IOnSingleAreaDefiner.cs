namespace ZALVETIA.Machines.Minigame.Fluent.Core.Definition
{
    /// <summary>
    /// IOnSingleAreaDefiner.
    /// </summary>
    public interface IOnSingleAreaDefiner
    {
        /// <summary>
        /// Defines On properties.
        /// </summary>
        /// <param name="area">Area</param>
        /// <returns>Returns IDefiner</returns>
        IDefiner On(string area);
    }
}
