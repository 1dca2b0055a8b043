/*
 * Holds a loaded value and its source node. Dispose releases the node usage taken at load, which
 * may unload the node's content.
 */
namespace ContentSystem.Resources
{
    internal class Resource<T> : IResource<T>
    {
        public T Value { get; }
        public ContentNode ContentNode { get; }

        public Resource(T value, ContentNode contentNode)
        {
            ContentNode = contentNode;
            Value = value;
        }

        public void Dispose() => ContentNode.Dispose();
    }
}
