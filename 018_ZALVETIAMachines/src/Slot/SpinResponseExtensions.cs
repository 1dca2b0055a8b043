using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>What a spin's response tells beside its fields.</summary>
    public static class SpinResponseExtensions
    {
        /// <summary>The server's scatter type of a scatter that opens a mini game.</summary>
        public const string MiniGameScatterType = "MINI_GAME";

        /// <summary>Whether the response's scatter opens a mini game (the reels game plays paying scatters itself).</summary>
        public static bool IsScatterTypeMinigame(this SpinResponse response)
        {
            return response.IsScatter && response.ScatterType == MiniGameScatterType;
        }
    }
}
