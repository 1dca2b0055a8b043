/*
 * Joins several content managers into one node of the hierarchy. For streams and loads it tries
 * its children in list order and returns the first non-null result. Unload and disposal are passed
 * on to every child, so the node acts as the owner of the children it holds. Children can be added
 * or removed between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content;


public class ContentManagerNode : AbstractHierarchicContentManager
{
    /// <summary>
    /// List order is search order: an earlier child shadows any later child that can serve the same
    /// name.
    /// </summary>
    private readonly List<IContentManager> _contents;

    public ContentManagerNode(IHierarchicContentManager parent = null) : base(parent)
    {
        _contents = new List<IContentManager>();
    }

    public IReadOnlyList<IContentManager> Contents => _contents;

    public void AddContent(IContentManager content)
    {
        _contents.Add(content);
    }

    public void RemoveContent(IContentManager content)
    {
        // Removing does not dispose the child. Removing a manager that is not in the list does
        // nothing.
        _contents.Remove(content);
    }

    protected override Stream OpenContentStream(string name)
    {
        // A null from a child means it lacks the name, and the search moves on; null is returned
        // only when no child has it. With children A and B where only B has "x", A yields null and
        // B's stream is returned.
        for (var i = 0; i < _contents.Count; i++)
        {
            var stream = _contents[i].OpenStream(name);

            if (stream != null)
                return stream;
        }

        return null;
    }

    protected override async Task<Stream> OpenContentStreamAsync(string name)
    {
        for (var i = 0; i < _contents.Count; i++)
        {
            // Children are awaited one at a time, so a later child is not queried until the
            // earlier one has finished.
            var stream = await _contents[i].OpenStreamAsync(name);

            if (stream != null)
                return stream;
        }

        return await Task.FromResult<Stream>(null);
    }

    protected override object ContentLoad(ResourceInfo resourceInfo)
    {
        for (var i = 0; i < _contents.Count; i++)
        {
            // The same first-non-null rule as for streams, applied to loaded objects.
            var o = _contents[i].Load(resourceInfo);

            if (o != null)
                return o;
        }

        return null;
    }

    protected override async Task<object> ContentLoadAsync(
        ResourceInfo resourceInfo)
    {
        for (var i = 0; i < _contents.Count; i++)
        {
            var o = await _contents[i].LoadAsync(resourceInfo);

            if (o != null)
                return o;
        }

        return await Task.FromResult<object>(null);
    }

    public override void UnLoad()
    {
        for (var i = 0; i < _contents.Count; i++)
        {
            _contents[i].UnLoad();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Each child is disposed here, even one that is also held by other code.
            for (var i = 0; i < _contents.Count; i++)
            {
                _contents[i].Dispose();
            }
        }
        base.Dispose(disposing);
    }
}
