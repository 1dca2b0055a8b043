namespace ZALVETIA.Machines.Minigame.Fluent.Core
{
    /// <summary>
    /// A mini game written against the fluent engine: it names its sounds, scenes, scene objects,
    /// choices and states, and defines what happens on start, on each choice and on each answer.
    /// </summary>
    public interface IFluentMiniGame : IFluentMiniGameDefinition, IFluentMiniGameBehaviour
    {
    }
}
