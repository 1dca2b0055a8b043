/*
 * Content manager placed in a tree, with a settable parent, children changed through AddChild and
 * RemoveChild, and whole-hierarchy unloading.
 */
using System.Collections.Generic;

namespace Evtero.Content
{
    public interface IHierarchicContentManager: IContentManager
    {
        IHierarchicContentManager Parent { get; set; }
        IReadOnlyList<IHierarchicContentManager> Children { get; }
        void AddChild(IHierarchicContentManager manager);
        void RemoveChild(IHierarchicContentManager manager);
        void UnloadHierarchy();
    }
}
