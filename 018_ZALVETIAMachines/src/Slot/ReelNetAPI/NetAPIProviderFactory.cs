using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ReelNetAPI
{
    /// <summary>
    /// The provider factory of a machine that talks to the server's common net API: the common start,
    /// spin and scatter converters, registered when it is made.
    /// </summary>
    public class NetAPIProviderFactory : ProviderFactory
    {
        public NetAPIProviderFactory()
        {
            new CommonProviderRegistrar().RegisterProviders(this);
        }
    }
}
