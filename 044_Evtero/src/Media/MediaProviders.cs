/*
 * Base for provider registries; the generic GetProvider casts with as, so an entry of the wrong
 * type yields null instead of throwing.
 */
using System;

namespace Evtero.Media {
    public abstract class MediaProviders {
        protected abstract Object GetproviderByType(Type type);

        public abstract void AddProvider(Type type, Object provider);

        public Object GetProvider(Type type) => this.GetproviderByType(type);

        public T GetProvider<T>() where T : class => this.GetProvider(typeof(T)) as T;
    }
}
