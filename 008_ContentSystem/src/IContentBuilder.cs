/*
 * Creates hierarchic content managers for a storage and root path. ContentHierarchyBuilder calls
 * Build and treats a null result as a directory without content.
 */
using Evtero.Content;
using Evtero.Storage;

namespace ContentSystem
{
    public interface IContentBuilder
    {
        IHierarchicContentManager Build(IFileStorage storage, string rootPath);
        IHierarchicContentManager BuildZip(IFileStorage storage, string rootPath, string zipPath);
        IHierarchicContentManager BuildBinary(IFileStorage storage, string rootPath, string bipPath);
    }
}
