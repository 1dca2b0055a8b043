using ZALVETIA.Machines.Minigame.Fluent.Core.Engine;

namespace ZALVETIA.Machines.Minigame.Fluent.Core
{
    /// <summary>
    /// Fluend Minigame behaviour Interface.
    /// </summary>
    public interface IFluentMiniGameBehaviour
    {
        /// <summary>
        /// Define Minigame behaviour
        /// </summary>
        /// <param name="engine">IFluentEngine</param>
        void DefineBehaviour(IFluentEngine engine);
    }
}
