/*
 * Wraps an AbstractContentManager as a node in the content hierarchy and forwards streams, loads
 * and unloading to it. The constructor points the wrapped manager's support object back at this
 * node. As a result, readers that load dependencies through Support.ContentManager go through the
 * hierarchy rather than straight to the bare manager.
 */
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content;
public class HierarchicContentManager : AbstractHierarchicContentManager
{
    public readonly AbstractContentManager Manager;

    public HierarchicContentManager(IHierarchicContentManager parent, AbstractContentManager manager) : base(parent)
    {
        Manager = manager;
        // Without this back-reference, nested loads made through Support.ContentManager would
        // bypass this node and its parent chain.
        Manager.Support.ContentManager = this;
    }

    protected override Stream OpenContentStream(string name)
    {
        return Manager.OpenStream(name);
    }

    protected override Task<Stream> OpenContentStreamAsync(string name)
    {
        return Manager.OpenStreamAsync(name);
    }

    protected override object ContentLoad(ResourceInfo resourceInfo)
    {
        return Manager.Load(resourceInfo);
    }

    protected override Task<object> ContentLoadAsync(ResourceInfo resourceInfo)
    {
        return Manager.LoadAsync(resourceInfo);
    }

    public override void UnLoad()
    {
        Manager.UnLoad();
    }

    protected override void Dispose(bool disposing)
    {
        // The node owns the wrapped manager and disposes it along with itself.
        if (disposing)
            Manager.Dispose();
        base.Dispose(disposing);
    }
}
