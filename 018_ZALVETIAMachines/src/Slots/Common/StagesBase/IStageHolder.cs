namespace Slots.Common.StagesBase
{
    /// <summary>Knows the stage (lobby, machine, mini game) the game is in; the host hands it in.</summary>
    public interface IStageHolder
    {
        IStage CurrentStage { get; }
    }
}
