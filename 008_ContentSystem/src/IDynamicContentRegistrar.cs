/*
 * Adds and removes content managers at runtime under slash-separated paths, with Contains and
 * Unload lookups.
 */
using Evtero.Content;

namespace ContentSystem
{
    public interface IDynamicContentRegistrar
    {
        bool Unload(string key);
        bool Contains(string path);
        void RegisterContent(string path, IHierarchicContentManager contentManager);
        void UnregisterContent(string path, bool withChildren);
    }
}
