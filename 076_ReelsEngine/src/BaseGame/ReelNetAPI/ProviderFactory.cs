using System;
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// Maps an input/output type pair to one converter, keyed by a 64-bit value built from both
    /// type hashes.
    /// </summary>
    public class ProviderFactory : IProviderFactory
    {
        protected Dictionary<ulong, IProvider> _map;

        public ProviderFactory()
        {
            _map = new Dictionary<ulong, IProvider>();
        }

        public IProvider<Tin, Tout> GetProvider<Tin, Tout>()
        {
            // Throws KeyNotFoundException for an unregistered pair, which CompositeProviderFactory
            // relies on.
            return _map[MakeHash<Tin, Tout>()] as IProvider<Tin, Tout>;
        }

        public void Clear()
        {
            _map.Clear();
        }

        public void Register<Tin, Tout>(IProvider<Tin, Tout> provider)
        {
            // Dictionary.Add throws if the pair, or a colliding hash, is already registered.
            _map.Add(MakeHash<Tin, Tout>(), provider);
        }

        protected ulong MakeHash<Tin, Tout>()
        {
            Type typeIn = typeof(Tin);
            Type typeOut = typeof(Tout);

            return MakeHash(typeIn, typeOut);
        }

        protected ulong MakeHash(Type inType, Type outType)
        {
            // Input hash fills the high 32 bits, output the low; the output hash is taken
            // as unsigned so it stays within the low 32 bits.
            return ((ulong) inType.GetHashCode()) << 32 | ((ulong) (uint) outType.GetHashCode());
        }
    }
}
