using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>A dance board's dice throw: the scatter's choice among the point's features, the character's steps and the
    /// feature that starts (negative: none).</summary>
    public class DanceBoardScatterResponse : ScatterResponse
    {
        public int CharacterSteps;

        public int FeatureIdToStart;
    }
}
