/*
 * Wraps a Spine skeleton as a scene node that poses and draws it each frame. AnimationStateHolder
 * is a shared slot for the AnimationState, so nodes and actions can hold it before a state exists
 * and still see any later replacement. SpineRendererNode owns the renderer, skin group and holder,
 * while a subclass supplies the skeleton. Update then applies the state, and Draw renders with the
 * node's world transform.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Spine4.Tools;
using Spine;

namespace Evtero.Scene.V3.Spine4
{
    public class AnimationStateHolder
    {
        private AnimationState _animationState;

        public void SetAnimationState(AnimationState animationState)
        {
            _animationState = animationState;
        }

        /// <summary>
        /// Returns false while no state has been set, which callers treat as a reason to skip their
        /// work.
        /// </summary>
        public bool TryGetAnimationState(out AnimationState animationState)
        {
            animationState = _animationState;
            return animationState != null;
        }

        public AnimationState AnimationState
        {
            get { return _animationState; }
        }

        public bool IsValid { get { return AnimationState != null; } }
    }

    public class SpineRendererNode : AbstractNode
    {
        public readonly SkeletonRenderer SkeletonRenderer;
        public readonly SkinGroup SkinGroup;
        public readonly AnimationStateHolder AnimationStateHolder;

        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
        public override MethodMap GetMethodMap()
        {
            return MethodMap;
        }
        protected static MethodMap RegisterMethods(MethodMap map)
        {
            // SetSkin takes two strings and forwards them unchanged to SkinGroup.SetSkin.
            map.Register<SpineRendererNode, string, string>("SetSkin",
                (node, g, n) => node.SkinGroup.SetSkin(g, n));
            return AbstractNode.RegisterMethods(map);
        }

        public SpineRendererNode(Game game) : base(game)
        {
            SkeletonRenderer = new SkeletonRenderer(game.RenderSupport);
            SkinGroup = new SkinGroup();
            AnimationStateHolder = new AnimationStateHolder();
        }

        protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
        {
            // Bounds are empty without a skeleton. Otherwise the rectangle starts at 0,0 and the
            // data width and height are cut to int, so 120.7 becomes 120.
            bounds = Rectangle.Empty;
            if (SkeletonRenderer.Skeleton != null)
            {
                bounds.X = 0;
                bounds.Y = 0;
                bounds.Width = (int)SkeletonRenderer.Skeleton.Data.Width;
                bounds.Height = (int)SkeletonRenderer.Skeleton.Data.Height;
            }
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);
            if (SkeletonRenderer.Skeleton != null)
            {
                if (AnimationStateHolder.TryGetAnimationState(out AnimationState animationState))
                {
                    // Only applies the state here; animation time moves forward in the Spine
                    // animation actions' Update.
                    animationState.Apply(SkeletonRenderer.Skeleton);
                }
                // World transforms are recomputed after Apply so that the drawn pose includes this
                // frame's animation.
                SkeletonRenderer.Skeleton.UpdateWorldTransform();
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            SkeletonRenderer.Draw(renderContext, ref TransformModel.WorldTransform.Position, ref TransformModel.WorldTransform.Origin, ref TransformModel.WorldTransform.Transform, ref TransformModel.WorldColor);
        }
    }
}
