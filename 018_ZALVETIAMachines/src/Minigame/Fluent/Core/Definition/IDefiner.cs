namespace ZALVETIA.Machines.Minigame.Fluent.Core.Definition
{
    /// <summary>
    /// IDefiner Interface.
    /// </summary>
    public interface IDefiner
    {
        /// <summary>
        /// Defines 
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        /// <returns>Returns IDefiner</returns>
        IDefiner The(string name, string value);
    }
}
