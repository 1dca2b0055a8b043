using Slots.Common.StagesBase;

namespace ZALVETIA.Common.Stages
{
    /// <summary>
    /// The program's stages (the lobby, a machine), one over another.
    /// </summary>
    public interface IStageManager
    {
        /// <summary>
        /// The stage in front, or null before the first one shows.
        /// </summary>
        IStage TopStage { get; }
    }
}
