namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// Any converter of the provider factory, whatever its input and output types.
    /// </summary>
    public interface IProvider : ReelsEngine.BaseGame.ReelNetAPI.IProvider
    {
    }
}
