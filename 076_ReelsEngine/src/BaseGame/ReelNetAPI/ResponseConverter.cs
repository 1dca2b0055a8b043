/*
 * Each Convert looks up the provider registered for the exact Tin/Tout pair and returns its
 * ConvertObject result. An unregistered pair fails inside that lookup.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class ResponseConverter
    {
        private readonly IProviderFactory _providerFactory;

        public ResponseConverter(IProviderFactory providerFactory)
        {
            _providerFactory = providerFactory;
        }

        public Tout Convert<Tin, Tout>(Tin response)
        {
            return _providerFactory.GetProvider<Tin, Tout>().ConvertObject(response);
        }
    }
}
