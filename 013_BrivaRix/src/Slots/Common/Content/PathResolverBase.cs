using System.Collections.Generic;

namespace Slots.Common.Content
{
    /// <summary>
    /// The paths of the files that a platform offers for a kind of content (a font's files).
    /// </summary>
    public interface IPathResolver
    {
        IReadOnlyList<string> Paths { get; }
    }

    public abstract class PathResolverBase : IPathResolver
    {
        protected PathResolverBase(IReadOnlyList<string> paths)
        {
            Paths = paths;
        }

        public IReadOnlyList<string> Paths { get; }
    }
}
