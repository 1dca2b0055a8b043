/*
 * Draws this node's sorted children into an offscreen target through a DrawableCollectionRenderer,
 * rather than in the normal draw pass, and exposes that target to other components as an
 * ITextureSource. The renderer's settings are published as named properties, and Invalidate and
 * Clear are published as named methods. The renderer is put into Game.RenderTargetPass when the
 * node enters the update/render loop, or when the graphics device becomes ready while the node is
 * in the loop. It is taken out again when the node leaves the loop. Adding a child, removing a
 * child or calling Invalidate marks the renderer dirty. Children are positioned with a private
 * transform model rather than the node's own, so they are laid out in the target's space.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class RenderTargetNode : RenderStatesNode
    {
        /// <summary>
        /// Built once per type during static initialisation, and shared by every instance; each
        /// Register* call adds its own entries and then chains to a base registration.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
        public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

        private readonly TransformModel _transformModel;
        public readonly DrawableCollectionRenderer<AbstractNode> Renderer;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        public override MethodMap GetMethodMap() => MethodMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Every property reads and writes straight through to Renderer, so the node holds no
            // copy of these values; Mode and ClearMode travel as int and are converted with a
            // plain cast in both directions.
            map
                .Register<RenderTargetNode, Rectangle>("CoordinateSystem",
                    (o, v) => o.Renderer.CoordinateSystem = v,
                    o => o.Renderer.CoordinateSystem)
                .Register<RenderTargetNode, Size>("Size",
                    (o, v) => o.Renderer.Size = v,
                    o => o.Renderer.Size)
                .Register<RenderTargetNode, bool>("Premultiplied",
                    (o, v) => o.Renderer.Premultiplied = v,
                    o => o.Renderer.Premultiplied,
                    true)
                .Register("Mode",
                    (RenderTargetNode o, int v) => o.Renderer.Mode = (RenderTargetRendererMode)v,
                    o => (int)o.Renderer.Mode)
                .Register("ClearMode",
                    (RenderTargetNode o, int v) => o.Renderer.ClearMode = (ClearMode)v,
                    o => (int)o.Renderer.ClearMode)
                .Register<RenderTargetNode, Color>("ClearColor",
                    (o, v) => o.Renderer.ClearColor = v,
                    o => o.Renderer.ClearColor);
            return AbstractNode.RegisterProperties(map);
        }

        protected static new MethodMap RegisterMethods(MethodMap map)
        {
            // Clear only raises the renderer's ClearFrame flag and acts later through the
            // renderer, whereas Invalidate marks the renderer dirty via OnInvalidate.
            map.Register<RenderTargetNode>("Invalidate",
                    node => node.Invalidate())
                .Register<RenderTargetNode>("Clear",
                    node => node.Renderer.ClearFrame = true);
            return ContainerNode.RegisterMethods(map);
        }

        public override ComponentMap GetComponentMap() => ComponentMap;

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            // Publishes the renderer itself as the node's ITextureSource component, so anything
            // that asks this node for a texture gets the render target's output.
            map
                .Register<RenderTargetNode, ITextureSource>(o => o.Renderer);
            return RenderStatesNode.RegisterComponents(map);
        }

        public RenderTargetNode(Game game, int capacity = 0) : base(game, capacity)
        {
            // The world parameters are computed once here and this model is not recalculated
            // anywhere in this class, so every child is laid out against this fixed model.
            _transformModel = new TransformModel();
            _transformModel.CalculateWorldParams();

            // The renderer shares the node's RenderSupport, RenderStates and SortedChildren, so it
            // draws the live, sorted child list with the node's states.
            Renderer = new DrawableCollectionRenderer<AbstractNode>(RenderSupport, RenderStates, SortedChildren);
            // Unsubscribed in Dispose, so the device does not keep the node alive or call it after
            // disposal.
            GraphicsDevice.DeviceReady += GraphicsDevice_ContextReady;
        }

        private void GraphicsDevice_ContextReady()
        {
            // A device that becomes ready while the node is outside the loop does not register the
            // renderer; registration then waits for SetInUpdateRenderLoop(true).
            if (InUpdateRenderLoop)
            {
                Game.RenderTargetPass.Add(Renderer);
            }
        }

        public void Invalidate()
        {
            OnInvalidate();
        }

        protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
        {
            // The node reports no area of its own, so its offscreen children do not widen the
            // bounds computed for its parent.
            bounds = Rectangle.Empty;
        }

        protected virtual void OnInvalidate()
        {
            // Overrides must keep setting Dirty (or call base), because child add/remove and
            // Invalidate rely on this to refresh the target.
            Renderer.Dirty = true;
        }

        protected override void OnChildAdded(AbstractNode node)
        {
            // Base bookkeeping runs first, so the renderer is marked dirty only after the child
            // list holds the new child.
            base.OnChildAdded(node);
            OnInvalidate();
        }

        protected override void OnChildRemoved(AbstractNode node, ComponentRemoveMode mode)
        {
            base.OnChildRemoved(node, mode);
            OnInvalidate();
        }

        public override void SetInUpdateRenderLoop(bool inLoop)
        {
            // Base state is updated before the renderer is added to or removed from the
            // render-target pass, so the pass tracks the node's loop membership.
            base.SetInUpdateRenderLoop(inLoop);
            if (!inLoop)
            {
                Game.RenderTargetPass.Remove(Renderer);
            }
            else
            {
                Game.RenderTargetPass.Add(Renderer);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            // Renderer.Initialize runs after switching to the loading thread environment, and the
            // base initialization continues only after it.
            await Game.Platform.LoadingThreadEnvironment.ToAndReturn();
            Renderer.Initialize();
            await base.OnInitializeAsync();
        }
        
        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            // The node's own model follows ParentTransformModel when one is set, else the passed
            // model. Children instead get _transformModel and an empty custom-model set, so
            // neither this transform nor ancestor custom models such as a projection reach them.
            TransformModel.CalculateWorldParams(ParentTransformModel ?? transformModel);
            foreach (var child in Children)
            {
                child.CalculateModels(_transformModel, EmptyModelCollection);
            }
        }

        /// <summary>
        /// Left empty on purpose: the children are drawn by Renderer in the render-target pass, and
        /// only its texture is shown elsewhere.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
        }
        
        protected override void Dispose(bool disposing)
        {
            // The event handler is detached only for an explicit dispose, not from a finalizer.
            if (disposing)
            {
                GraphicsDevice.DeviceReady -= GraphicsDevice_ContextReady;
            }
            
            base.Dispose(disposing);
        }
    }
}
