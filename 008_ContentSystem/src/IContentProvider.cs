/*
 * Key-based access to content nodes; Get's result carries a usage that the caller must release.
 */
using System;
using Evtero.Content;

namespace ContentSystem
{
    public interface IContentProvider : IDisposable
    {
        bool Contains(string key);
        ContentNode Get(string key);
        IContentProvider CreateChild(string key);
        bool Unload(string key);
    }
}
