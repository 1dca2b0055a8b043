/*
 * A scene node that owns an ordered set of child nodes and forwards work to them: lifecycle calls,
 * the update/render loop flag, state machine events, drawing and bounding-box computation. Input
 * events first pass the node's event filters. They then go to visible children from last to first
 * until one accepts them, and then to the node's own base handling. Drawing, bounds and input use
 * the visible list of SortedChildren, while state machine and lifecycle calls use every child.
 * Adds and removes go through the collection's events, which set Parent and align each child's
 * initialization and loop state with this node.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.V3;

public class ContainerNode : AbstractNode
{
    public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());

    public override MethodMap GetMethodMap()
    {
        return MethodMap;
    }

    protected static MethodMap RegisterMethods(MethodMap map)
    {
        // Both methods wrap the string in a ParamEvent: one delivers it synchronously, the other
        // posts it. This class overrides both targets to loop over the children only, so the
        // container's own state machine does not receive them.
        map.Register<ContainerNode, string>("SendSMEvent", (node, p) => { node.SendToStateMachine(new ParamEvent<string>(p)); });
        map.Register<ContainerNode, string>("SendSMEventAsync", (node, p) => { node.PostToStateMachine(new ParamEvent<string>(p)); });

        return AbstractNode.RegisterMethods(map);
    }

    private readonly ComponentCollection<AbstractNode> _components;

    protected readonly GameComponentCollection<AbstractNode> SortedChildren;

    public readonly EventFiltersCollection EventFilters;

    /// <summary>
    /// Subscribers attach directly to the collection's event, alongside the OnChildAdded handler
    /// registered in the constructor.
    /// </summary>
    public event Action<AbstractNode> ComponentAdded
    {
        add => _components.ComponentAdded += value;
        remove => _components.ComponentAdded -= value;
    }

    public event Action<AbstractNode, ComponentRemoveMode> ComponentRemoved
    {
        add => _components.ComponentRemoved += value;
        remove => _components.ComponentRemoved -= value;
    }

    public ContainerNode(Game game, TransformModel transformModel, int capacity = 0)
        : base(game, transformModel)
    {
        _components = new ComponentCollection<AbstractNode>(capacity);
        SortedChildren = new GameComponentCollection<AbstractNode>(_components);

        _components.ComponentAdded += OnChildAdded;
        _components.ComponentRemoved += OnChildRemoved;

        EventFilters = new EventFiltersCollection();
    }

    public ContainerNode(Game game, int capacity = 0) : this(game, new TransformModel(), 0)
    {
    }

    protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
    {
        ref Components<AbstractNode> children = ref SortedChildren.VisibleComponents;
        var childrenArray = children.Collection;

        // Bounds are the union of each visible child's rectangle after its local transform,
        // position and origin are applied. With no visible children the result is Rectangle.Empty.
        if (children.Count > 0)
        {
            AbstractNode child = childrenArray[0];

            // Each child recomputes its own bounds and local transform before its rectangle is
            // mapped, so the union uses current values.
            child.CalculateBounds(option);
            child.TransformModel.CalculateLocalTransform();

            RectangleF unionRect;
            RectangleF.BoundingRectangle(ref child.TransformModel.position, ref child.TransformModel.WorldTransform.Origin,
                ref child.BoundingRect,
                ref child.TransformModel.transform, out unionRect);


            for (int i = 1; i < children.Count; i++)
            {
                child = childrenArray[i];

                child.CalculateBounds(option);
                child.TransformModel.CalculateLocalTransform();

                RectangleF bound;
                RectangleF.BoundingRectangle(ref child.TransformModel.position, ref child.TransformModel.WorldTransform.Origin,
                    ref child.BoundingRect,
                    ref child.TransformModel.transform, out bound);

                RectangleF.Union(ref bound, ref unionRect, out unionRect);
            }

            // X and Y go through MathHelper.Round, while width and height are rounded by adding
            // 0.5 and truncating. For example, a width of 10.4 becomes 10 and 10.6 becomes 11.
            bounds.X = MathHelper.Round(unionRect.X);
            bounds.Y = MathHelper.Round(unionRect.Y);
            bounds.Width = (int) (unionRect.Width + 0.5f);
            bounds.Height = (int) (unionRect.Height + 0.5f);
        }
        else
        {
            bounds = Rectangle.Empty;
        }
    }

    public override void SendEvent(Event e)
    {
        // A blocked node drops the event before any filter, child or base handler sees it.
        if (BlockEvents)
        {
            return;
        }

        bool proceed = true;

        if (EventFilters.Count > 0)
        {
            for (int i = 0; i < EventFilters.Count; i++)
            {
                AbstractEventFilter eventFilter = EventFilters[i];

                // The first active filter that returns true stops the event entirely, so neither
                // the children nor base handling receive it.
                if (eventFilter.Active && eventFilter.FilterEvent(this, e))
                {
                    proceed = false;
                    break;
                }
            }
        }

        if (proceed)
        {
            // Children get the event before the node itself. base.SendEvent is still called here
            // even when a child accepted it.
            ProceedToChildren(e);
            base.SendEvent(e);
        }
    }

    protected virtual void ProceedToChildren(Event e)
    {
        ref Components<AbstractNode> children = ref SortedChildren.VisibleComponents;
        var childrenArray = children.Collection;

        // Iterating from the end offers the event first to the children that Draw renders last.
        // For example, with children A, B and C, C is tried first, and A is never reached once C
        // accepts.
        for (int i = children.Count - 1; i >= 0; i--)
        {
            childrenArray[i].SendEvent(e);

            if (e.IsAccepted)
            {
                break;
            }
        }
    }

    public override void SendToStateMachine(Event e)
    {
        IReadOnlyList<AbstractNode> children = _components.All;

        // Every child receives the event, visible or not, in list order.
        for (int i = 0; i < children.Count; i++)
        {
            children[i].SendToStateMachine(e);
        }
    }

    public override void PostToStateMachine(Event e)
    {
        IReadOnlyList<AbstractNode> children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            children[i].PostToStateMachine(e);
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        var children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            children[i].Initialize();
        }
    }

    protected override async Task OnInitializeAsync()
    {
        var children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            await children[i].InitializeAsync();
        }

        await base.OnInitializeAsync();
    }

    protected override void OnDeinitialize()
    {
        var children = _components.All;

        if (children.Count > 0)
        {
            // Deinitialization walks the children in reverse, the opposite of initialization
            // order. It finishes before the node's own base deinitialization.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                children[i].Deinitialize();
            }
        }

        base.OnDeinitialize();
    }

    public override void RestartStateMachine()
    {
        var children = _components.All;

        for (int i = 0; i < children.Count; i++)
        {
            children[i].RestartStateMachine();
        }
    }

    public override void SetInUpdateRenderLoop(bool inLoop)
    {
        base.SetInUpdateRenderLoop(inLoop);

        // The flag is pushed to every child, not only to the active or visible ones.
        for (int i = 0; i < _components.All.Count; i++)
        {
            _components.All[i].SetInUpdateRenderLoop(inLoop);
        }
    }

    public override void Draw(RenderContext renderContext)
    {
        ref Components<AbstractNode> children = ref SortedChildren.VisibleComponents;
        var childrenArray = children.Collection;

        for (int i = 0; i < children.Count; i++)
        {
            childrenArray[i].Draw(renderContext);
        }
    }

    public override IReadOnlyList<AbstractNode> Children => _components.All;

    public void RefreshChildrenCache()
    {
        SortedChildren.RefreshActiveCache();
        SortedChildren.RefreshVisibleCache();
    }

    public void SortVisibleComponents(IComparer<AbstractNode> comparer)
    {
        // Sorting reorders the visible list used by Draw, bounds and event dispatch. The comparer
        // therefore also decides which child is offered events first: the one sorted last.
        SortedChildren.SortVisibleComponents(comparer);
    }

    public void AddChild(AbstractNode child)
    {
        _components.Add(child);
    }

    public async Task AddChildAsync(AbstractNode child)
    {
        if (IsInitialized || IsBeginInitialize)
        {
            // The child is initialized asynchronously before being added. OnChildAdded then also
            // calls its synchronous Initialize.
            await child.InitializeAsync();
        }

        _components.Add(child);
    }

    public void RemoveChild(AbstractNode child, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
    {
        _components.Remove(child, mode);
    }

    public void RemoveAllChildren(ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
    {
        _components.RemoveAll(mode);

        // Both caches are refreshed after clearing. RemoveChild does not refresh them itself.
        SortedChildren.RefreshActiveCache();
        SortedChildren.RefreshVisibleCache();
    }

    protected virtual void OnChildAdded(AbstractNode node)
    {
        // A child added while this node is in the loop enters the loop before Parent is set and
        // before it is initialized.
        if (InUpdateRenderLoop)
        {
            node.SetInUpdateRenderLoop(true);
        }

        node.Parent = this;

        if (IsInitialized || IsBeginInitialize)
        {
            node.Initialize();
        }
    }

    protected virtual void OnChildRemoved(AbstractNode node, ComponentRemoveMode mode)
    {
        if (InUpdateRenderLoop)
        {
            node.SetInUpdateRenderLoop(false);
        }

        node.Parent = null;

        if (IsInitialized || IsBeginInitialize)
        {
            // A child is deinitialized only when this node is initialized or initializing and the
            // mode is Deinitialize. Dispose mode disposes it regardless, without calling
            // Deinitialize first.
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

    protected override void OnActiveChanged()
    {
        base.OnActiveChanged();

        // The active cache is refreshed only when the node becomes inactive, not when it becomes
        // active again.
        if (!Active)
        {
            SortedChildren.RefreshActiveCache();
        }
    }

    protected override void OnVisibleChanged()
    {
        base.OnVisibleChanged();

        if (!Visible)
        {
            // The visible cache is likewise refreshed only when the node becomes hidden.
            SortedChildren.RefreshVisibleCache();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            var children = _components.All;

            if (children.Count > 0)
            {
                // Children are disposed in reverse order, and then the base disposes this node.
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    children[i].Dispose();
                }
            }
        }

        base.Dispose(disposing);
    }
}
