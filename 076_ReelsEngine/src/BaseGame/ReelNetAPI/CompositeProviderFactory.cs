/*
 * Sends each registration to every inner provider factory and answers each lookup from the first
 * inner factory, in constructor order, that holds the requested input/output pair.
 */
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class CompositeProviderFactory : IProviderFactory
    {
        private readonly IList<IProviderFactory> _innerFactories;

        public CompositeProviderFactory(params IProviderFactory[] innerFactories)
        {
            _innerFactories = innerFactories;
        }

        public void Register<TIn, TOut>(IProvider<TIn, TOut> provider)
        {
            foreach (var innerFactory in _innerFactories)
            {
                innerFactory.Register(provider);
            }
        }

        public IProvider<Tin, Tout> GetProvider<Tin, Tout>()
        {
            foreach (var innerFactory in _innerFactories)
            {
                // Only KeyNotFoundException moves the search on to the next factory. Any other
                // exception, or a null returned by an inner factory, ends the search there. With
                // no inner factories, or none holding the pair, the InvalidOperationException
                // below is thrown.
                try
                {
                    return innerFactory.GetProvider<Tin, Tout>();
                }
                catch (KeyNotFoundException)
                {
                }
            }

            throw new System.InvalidOperationException(
                string.Format("Provider [{0}] => [{1}] is not registered", typeof(Tin), typeof(Tout)));
        }

        public void Clear()
        {
            foreach (var innerFactory in _innerFactories)
            {
                innerFactory.Clear();
            }
        }
    }
}
