/*
 * Walks a file storage recursively and builds a content-node tree. Each directory for which the
 * content builder returns a manager gets its own node, linked under the nearest ancestor node.
 * Directories without a manager add no node, so their subdirectories attach to the closest
 * ancestor that has one.
 */
using System;
using Evtero.Storage;
using Evtero.Content;

namespace ContentSystem
{
    public class ContentHierarchyBuilder
    {
        private readonly IContentBuilder _contentBuilder;

        public ContentHierarchyBuilder(IContentBuilder contentBuilder)
        {
            _contentBuilder = contentBuilder;
        }

        public ContentNode Build(IFileStorage storage)
        {
            return BuildContentNode(null, storage, storage.RootDirectory);
        }

        private ContentNode BuildContentNode(ContentNode parentContentNode, IFileStorage storage, string rootPath)
        {
            var contentManager = _contentBuilder.Build(storage, rootPath);

            ContentNode contentNode;
            if (contentManager != null)
            {
                contentNode = new ContentNode(PathUtils.NormalizeSlashes(PathUtils.GetSubPath(storage.RootDirectory, rootPath)), contentManager)
                {
                    Parent = parentContentNode
                };
            }
            else
            {
                // With neither a manager nor a parent, as at the top-level storage, a root keyed
                // by the empty string is created and tagged with the storage root directory, so
                // the tree always has a root.
                contentNode = parentContentNode ?? new ContentNode(string.Empty,
                    new ContentManagerNode(null) { Tag = storage.RootDirectory });
            }

            BuildChildren(storage, rootPath, contentNode);

            return contentNode;
        }

        private void BuildChildren(IFileStorage storage, string rootPath, ContentNode parentContentNode)
        {
            foreach (var entry in storage.GetEntries())
            {
                if (entry.Type == StorageEntry.EntryType.Directory)
                {
                    var folderName = PathUtils.GetSubPath(entry.Path, storage.RootDirectory);
                    var subStorage = storage.CreateSubStorage(folderName);
                    // rootPath is passed on unchanged, so every node's key is computed against the
                    // same top-level root path, not against its immediate parent.
                    BuildContentNode(parentContentNode, subStorage, rootPath);
                }
            }
        }
    }
}
