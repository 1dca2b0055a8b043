namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// Keeps one converter for each input and output type pair.
    /// </summary>
    public interface IProviderFactory
    {
        void Register<TIn, TOut>(IProvider<TIn, TOut> provider);
        IProvider<Tin, Tout> GetProvider<Tin, Tout>();

        void Clear();
    }
}
