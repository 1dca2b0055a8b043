namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// The spin response of the machines built on this core: the reels engine's response, which
    /// holds every field they read.
    /// </summary>
    public class SpinResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
    }
}
