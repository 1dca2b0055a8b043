using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ReelNetAPI
{
    /// <summary>Registers a slot's converters of server answers to the reels engine's responses.</summary>
    public interface IProviderRegistrar
    {
        void RegisterProviders(IProviderFactory providerFactory);
    }
}
