using ZALVETIA.Machines.Minigame.Fluent.Core.Definition;
using ZALVETIA.Machines.Minigame.Fluent.Core.Engine;

namespace ZALVETIA.Machines.Minigame.Fluent.Core
{
    /// <summary>
    /// Fluend Minigame definition Interface.
    /// </summary>
    public interface IFluentMiniGameDefinition
    {
        /// <summary>
        /// Defines sounds
        /// </summary>
        void DefineSounds(IDefiner define);
        /// <summary>
        /// Defines scenes 
        /// </summary>
        void DefineScenes(IDefiner define);
        /// <summary>
        /// Defines sceneObjects
        /// </summary>
        void DefineSceneObjects(IOnSingleAreaDefiner define);
        /// <summary>
        /// Defines choices
        /// </summary>
        void DefineChoices(IOnSingleAreaDefiner define);
        /// <summary>
        /// Defines states
        /// </summary>
        void DefineStates(IOnAreasDefiner define);
    }
}
