/*
 * Builds Spine skeleton nodes for scenes and ties animation actions to them.
 * SpineNodeBuilder.RegisterBuilder registers three node keys that share one property map and one
 * method map. The keys differ only in the ISkeletonDataProvider, which picks the reader:
 * SkeletonJson3, SkeletonJson or SkeletonBinary. When initialized, a SpineNode creates its atlas,
 * skeleton and animation state from SkeletonName and AtlasName, reusing them while both names
 * still match, and then loads the atlas. BindActions gives each bound action the node's
 * AnimationStateHolder, and that is how actions and node share one AnimationState.
 */
using Evtero.Content;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V3.Builders.V3;
using Evtero.Spine4.Tools;
using Spine;
using System;

namespace Evtero.Scene.V3.Spine4
{
    public interface ISkeletonDataProvider
    {
        /// <summary>
        /// Implementations read the skeleton data named skeletonName from streamSource, with atlas
        /// passed to the reader as its only atlas.
        /// </summary>
        SkeletonData ReadData(Atlas atlas, string skeletonName, IStreamSource streamSource);
    }

    public class Spine3SkeletonJsonDataProvider : ISkeletonDataProvider
    {
        public SkeletonData ReadData(Atlas atlas, string skeletonName, IStreamSource streamSource)
        {
            return new SkeletonJson3(new Atlas[] { atlas }).ReadSkeletonData(skeletonName, streamSource);
        }
    }

    public class Spine4SkeletonJsonDataProvider : ISkeletonDataProvider
    {
        public SkeletonData ReadData(Atlas atlas, string skeletonName, IStreamSource streamSource)
        {
            return new SkeletonJson(new Atlas[] { atlas }).ReadSkeletonData(skeletonName, streamSource);
        }
    }

    public class Spine4SkeletonBinDataProvider : ISkeletonDataProvider
    {
        public SkeletonData ReadData(Atlas atlas, string skeletonName, IStreamSource streamSource)
        {
            return new SkeletonBinary(new Atlas[] { atlas }).ReadSkeletonData(skeletonName, streamSource);
        }
    }

    public class SpineNode : SpineRendererNode
    {
        protected ISkeletonDataProvider Provider;
        public readonly IContentManager ContentManager;
        public Atlas Atlas;
        public string SkeletonName;
        public string AtlasName;

        /// <summary>
        /// Built once and shared by every SpineNode instance through GetPropertyMap.
        /// </summary>
        public static readonly Evtero.Components.PropertyMap PropertyMap = RegisterProperties(new Evtero.Components.PropertyMap());
        public override Evtero.Components.PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
        {
            // The two name properties are registered first, then AbstractNode.RegisterProperties
            // adds its own entries to the same map.
            map.Register<SpineNode, string>(nameof(SkeletonName),
                (o, v) => o.SkeletonName = v,
                o => o.SkeletonName);
            map.Register<SpineNode, string>(nameof(AtlasName),
                (o, v) => o.AtlasName = v,
                o => o.AtlasName);
            return AbstractNode.RegisterProperties(map);
        }
        public SpineNode(Game game, IContentManager manager, ISkeletonDataProvider provider) : base(game)
        {
            ContentManager = manager;
            Provider = provider;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // With either name missing nothing is created or loaded, so the skeleton stays as it
            // was.
            if (!string.IsNullOrEmpty(SkeletonName) && !string.IsNullOrEmpty(AtlasName))
            {
                if (IsNeedNewInstance())
                {
                    CreateNewInstance();
                }
                // Load runs even when the existing atlas was reused.
                Atlas.Load();
            }
        }

        protected override async System.Threading.Tasks.Task OnInitializeAsync()
        {
            // Same steps as OnInitialize, except that the atlas loads asynchronously and the base
            // initialization runs last instead of first.
            if (!string.IsNullOrEmpty(SkeletonName) && !string.IsNullOrEmpty(AtlasName))
            {
                if (IsNeedNewInstance())
                {
                    CreateNewInstance();
                }
                await Atlas.LoadAsync();
            }
            await base.OnInitializeAsync();
        }

        private void CreateNewInstance()
        {
            IStreamSource streamSource;
            // The platform option picks CachedStreamSource or StreamSource. The chosen source then
            // serves both the atlas and the skeleton data.
            if (Game.Platform.Options.UseBufferedStreamForSpine)
            {
                streamSource = new CachedStreamSource(ContentManager);
            }
            else
            {
                streamSource = new Evtero.Spine4.Tools.StreamSource(ContentManager);
            }
            Atlas = new Atlas(AtlasName, streamSource, new Texture2DLoader(ContentManager));
            // Provider decides which reader, and so which file format, produces the skeleton data.
            SkeletonData skeletonData = Provider.ReadData(Atlas, SkeletonName, streamSource);
            SkeletonRenderer.Skeleton = new Spine.Skeleton(skeletonData);
            // SkinGroup works on the same Skeleton object, so SetSkin changes what
            // SkeletonRenderer draws.
            SkinGroup.Skeleton = SkeletonRenderer.Skeleton;
            AnimationStateData animationStateData = new AnimationStateData(SkeletonRenderer.Skeleton.Data);
            // Replaces the state inside the existing holder, not the holder itself, so actions
            // already bound to this holder use the new state.
            AnimationStateHolder.SetAnimationState(new AnimationState(animationStateData));
        }

        private bool IsNeedNewInstance()
        {
            // Both names are compared case-insensitively. For example, SkeletonName "Hero" against
            // data named "hero" keeps the current instance and its animation state, while a
            // missing atlas or skeleton, or any name mismatch, means a rebuild.
            if (Atlas != null && SkeletonRenderer.Skeleton != null && string.Equals(SkeletonName, SkeletonRenderer.Skeleton.Data.Name, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(AtlasName, Atlas.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

    }

    public class SpineNodeBuilder
    {
        public static void RegisterBuilder()
        {
            // Keys 108, 109 and 110 get the same property and method maps, so they differ only in
            // their build function.
            NodeFunctions.DefaultFunctions.PropertyMaps[108] = SpineNode.PropertyMap;
            NodeFunctions.DefaultFunctions.PropertyMaps[109] = SpineNode.PropertyMap;
            NodeFunctions.DefaultFunctions.PropertyMaps[110] = SpineNode.PropertyMap;
            NodeFunctions.DefaultFunctions.MethodMaps[108] = SpineRendererNode.MethodMap;
            NodeFunctions.DefaultFunctions.MethodMaps[109] = SpineRendererNode.MethodMap;
            NodeFunctions.DefaultFunctions.MethodMaps[110] = SpineRendererNode.MethodMap;
            // Each build function gives a new SpineNode its own provider instance, passes it with
            // the resource to NodeFunctions.CopyFields, and returns that result.
            NodeFunctions.DefaultFunctions.BuildFunctions[108] = BuildSpineNode3;
            NodeFunctions.DefaultFunctions.BuildFunctions[109] = BuildSpineNode4;
            NodeFunctions.DefaultFunctions.BuildFunctions[110] = BuildSpineNode4Bin;
            // Action builders and the action binder are registered here too, so this one call sets
            // up both nodes and Spine actions.
            SpineActionBuilder.RegisterBuilder();
            Builders.V3.SceneBuilder.SpineActionBinder = BindActions;
        }

        private static Evtero.Components.GameComponent BuildSpineNode4Bin(NodeBuildContext context, NodeResource resource, NodeArray array)
        {
            return NodeFunctions.CopyFields(context.ReflectInfos, resource, new SpineNode(context.Game, context.ContentManager, new Spine4SkeletonBinDataProvider()));
        }

        private static Evtero.Components.GameComponent BuildSpineNode4(NodeBuildContext context, NodeResource resource, NodeArray array)
        {
            return NodeFunctions.CopyFields(context.ReflectInfos, resource, new SpineNode(context.Game, context.ContentManager, new Spine4SkeletonJsonDataProvider()));
        }

        private static Evtero.Components.GameComponent BuildSpineNode3(NodeBuildContext context, NodeResource resource, NodeArray array)
        {
            return NodeFunctions.CopyFields(context.ReflectInfos, resource, new SpineNode(context.Game, context.ContentManager, new Spine3SkeletonJsonDataProvider()));
        }

        private static void BindActions(Evtero.Components.GameComponent[] nodes, Evtero.Actions.AbstractAction[] actions, SceneV3Resource resource)
        {
            // Each entry of SpineActionBindingIndices points into SpineActionBindingResources,
            // read by reference, whose record names a node index and an action index in the arrays
            // passed in.
            for (int i = 0; i < resource.SpineActionBindingIndices.Length; i++)
            {
                ref SpineActionBindingData bindingResource = ref resource.SpineActionBindingResources[resource.SpineActionBindingIndices[i]];
                // The casts throw InvalidCastException if the indexed node is not a SpineNode or
                // the indexed action is not an AbstractSpineAnimationAction.
                SpineNode node = (SpineNode)nodes[(int)bindingResource.SpineNodeIndex];
                AbstractSpineAnimationAction animationAction = (AbstractSpineAnimationAction)actions[(int)bindingResource.SpineActionIndex];
                // The holder is handed over rather than its current state, so the binding works
                // even before the node has created a state.
                animationAction.SetAnimationStateHolder(node.AnimationStateHolder);
            }
        }
    }
}
