/*
 * Extends the engine's provider factory with typed registration, and redeclares GetProvider and
 * Clear with new.
 */
namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    public interface IProviderFactory : ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory
    {
        void Register<TIn, TOut>(IProvider<TIn, TOut> provider);
        new IProvider<Tin, Tout> GetProvider<Tin, Tout>();

        new void Clear();
    }
}
