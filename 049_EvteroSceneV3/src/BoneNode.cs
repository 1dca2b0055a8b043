/*
 * Holds child nodes in a component collection and mirrors its lifecycle onto them. Initialization,
 * deinitialization and disposal are forwarded to every child. Children added or removed while this
 * node is initialized or initializing are initialized or deinitialized at once through the
 * collection's events, which also set and clear each child's Parent. SortedChildren wraps the same
 * collection instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Components;

namespace Evtero.Scene.V3;

public class BoneNode : AbstractNode
{
    private readonly ComponentCollection<AbstractNode> _components;

    protected readonly GameComponentCollection<AbstractNode> SortedChildren;

    public BoneNode(Game game, int capacity = 0) : base(game)
    {
        _components = new ComponentCollection<AbstractNode>(capacity);
        SortedChildren = new GameComponentCollection<AbstractNode>(_components);

        // These handlers route every Add and Remove through OnChildAdded and OnChildRemoved. Those
        // keep Parent and the child's initialization state in step with this node.
        _components.ComponentAdded += OnChildAdded;
        _components.ComponentRemoved += OnChildRemoved;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        IReadOnlyList<AbstractNode> children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            // Children are initialized after this node's own base initialization, in list order.
            children[i].Initialize();
        }
    }

    protected override async Task OnInitializeAsync()
    {
        var children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            // Each child is awaited in turn, so children initialize one after another. The base
            // async step runs only once all of them have finished.
            await children[i].InitializeAsync();
        }

        await base.OnInitializeAsync();
    }

    protected override void OnDeinitialize()
    {
        IReadOnlyList<AbstractNode> children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            children[i].Deinitialize();
        }

        base.OnDeinitialize();
    }

    public override IReadOnlyList<AbstractNode> Children => _components.All;

    public void AddChild(AbstractNode child)
    {
        _components.Add(child);
    }

    public async Task AddChildAsync(AbstractNode child)
    {
        // The child is initialized asynchronously before it is added. Add then raises
        // ComponentAdded, and OnChildAdded calls the synchronous Initialize on it as well. What
        // that second call does is up to AbstractNode.
        if (IsInitialized || IsBeginInitialize)
        {
            await child.InitializeAsync();
        }

        _components.Add(child);
    }

    public void RemoveChild(AbstractNode child, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
    {
        _components.Remove(child, mode);
    }

    public void RemoveAllChilds(ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
    {
        _components.RemoveAll(mode);
    }

    protected void OnChildAdded(AbstractNode node)
    {
        node.Parent = this;

        if (IsInitialized || IsBeginInitialize)
        {
            node.Initialize();
        }
    }

    protected void OnChildRemoved(AbstractNode node, ComponentRemoveMode mode)
    {
        node.Parent = null;

        // A child is deinitialized only when this node is initialized or initializing and the mode
        // is Deinitialize. Dispose mode disposes the child whatever this node's state, without
        // calling Deinitialize first.
        if (IsInitialized || IsBeginInitialize)
        {
            if (mode == ComponentRemoveMode.Deinitialize)
            {
                node.Deinitialize();
            }
        }

        if (mode == ComponentRemoveMode.Dispose)
        {
            node.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Children are disposed in forward order and are not removed from the collection.
            IReadOnlyList<AbstractNode> children = _components.All;

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Dispose();
            }
        }

        base.Dispose(disposing);
    }
}
