/*
 * Turns a flat, serialized list of container resources into a tree of scene objects. BuildNodes
 * walks the requested node indices in order, looks up a build function in a static table by each
 * resource's numeric node type, and stores each new object in a shared NodeArray. Each build
 * function constructs a concrete scene object from the game, and for some types the content
 * manager. It then copies serialized property values onto it through the reflect info for that
 * type and links children, which are earlier entries addressed by backward offsets from the
 * current slot. Because of that, the list must be ordered child before parent, and the last entry
 * becomes the root.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Layouts.Elements;
using Evtero.Layouts.Segments;
using Evtero.Models;
using Evtero.Scene.Builders.V3;
using Evtero.Scene.V2.Layout;
using Evtero.Scene.V2.Widgets;
using Evtero.Text;
using Evtero.Resource.Scene.V3;
using Evtero.Utils;

using BitmapTextEdit = Evtero.Scene.V2.Widgets.BitmapTextEdit;
using TtfTextEdit = Evtero.Scene.V2.Widgets.TtfTextEdit;
using TextLineEditor = Evtero.Scene.V2.Widgets.TextLineEditor;
using TextBlockEditor = Evtero.Scene.V2.Widgets.TextBlockEditor;
using Evtero.Scene.V3.Builders.V3;

namespace Evtero.Scene.V2.Builders.V3 {
    /// <summary>
    /// Per-call state lives in _reflectInfos, so one instance runs one BuildNodes call at a time;
    /// the delegate table is static and shared by all instances.
    /// </summary>
    public sealed class NodeBuilder {
        /// <summary>
        /// Dispatch table indexed by NodeType.Type. Each entry takes the builder as an explicit
        /// argument, which lets the table be static and built once while still reaching
        /// per-instance fields.
        /// </summary>
        private static readonly Func<NodeBuilder, ContainerResource, NodeArray, SceneObject>[] NodeBuildFunctions
            = CreateNodeBuildFunctions();

        /// <summary>
        /// Allocates 108 slots, so usable type codes run from 0 to 107. Slots not assigned below
        /// stay null: a resource whose code has no entry makes BuildNodes invoke a null delegate
        /// and throw NullReferenceException, and a code of 108 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static Func<NodeBuilder, ContainerResource, NodeArray, SceneObject>[] CreateNodeBuildFunctions() {
            var funcs = new Func<NodeBuilder, ContainerResource, NodeArray, SceneObject>[108];

            // Each code below is assigned exactly once, so the order of these assignments has no
            // effect on the result.
            funcs[16] = BuildContainerNode;
            funcs[1] = BuildSoundNode;
            funcs[2] = BuildStreamingNode;
            funcs[12] = BuildMultilineBitmapTextNode;
            funcs[13] = BuildMultilineTtfTextNode;
            funcs[5] = BuildSpriteNode;
            funcs[6] = BuildTileNode;
            funcs[7] = BuildNinePatchNode;
            funcs[9] = BuildVideoSpriteNode;
            funcs[14] = BuildParticleNode;
            funcs[90] = BuildParticle2Node;
            funcs[18] = BuildScreenAlignmentNode;
            funcs[8] = BuildTextureRendererNode;
            funcs[10] = BuildBitmapTextNode;
            funcs[11] = BuildTtfTextNode;
            funcs[28] = BuildRenderTargetNode;
            funcs[25] = BuildMaskTextureNode;
            funcs[43] = BuildMultiMaskTextureNode;
            funcs[33] = BuildButtonNode;
            funcs[34] = BuildCheckBoxNode;
            funcs[35] = BuildTtfTextEditNode;
            funcs[36] = BuildBitmapTextEditNode;
            funcs[38] = BuildProgressNode;
            funcs[30] = BuildGlowNode;
            funcs[29] = BuildBlurNode;
            funcs[51] = BuildGlow2Node;
            funcs[50] = BuildBlur2Node;
            funcs[41] = BuildLayeredBitmap2TextNode;
            funcs[42] = BuildLayeredBitmap3TextNode;
            funcs[44] = BuildLinearLayoutGroupNode;
            funcs[53] = BuildLayoutGroupNode;
            funcs[45] = BuildSpriteLayoutElementNode;
            funcs[46] = BuildTextLayoutElementNode;
            funcs[59] = BuildTextBlockLayoutElementNode;
            funcs[47] = BuildSetBoundsLayoutElementNode;
            funcs[48] = BuildBoundsLayoutElementNode;
            funcs[49] = BuildProjectionBoundsNode;
            funcs[87] = BuildProjectionSizeNode;
            funcs[54] = BuildRasterizerNode;
            funcs[58] = BuildVertexColorModelNode;
            funcs[63] = BuildRasterizerLayoutElementNode;
            funcs[65] = BuildTextLineEditorNode;
            funcs[66] = BuildTextBlockEditorNode;
            funcs[67] = BuildBitmapTextBlockNode;
            funcs[68] = BuildTtfTextBlockNode;
            funcs[79] = BuildTimeScaleModelNode;
            funcs[52] = BuildMeshNode;
            // Codes 4 and 62 map to functions declared with a NodeResource parameter; they cast
            // back to ContainerResource and treat children as bones rather than as attached child
            // nodes.
            funcs[4] = BuildSkinnerNode;
            funcs[3] = BuildTexturedMeshNode;
            funcs[62] = BuildTexturedSkinnerNode;
            funcs[83] = BuildQuadMeshNode;
            funcs[84] = BuildTexturedQuadMeshNode;
            funcs[104] = BuildScreenAlignmentNode2;
            funcs[69] = BuildParentAlignmentNode;

            return funcs;
        }

        /// <summary>
        /// Passed to the constructor of every scene object built here.
        /// </summary>
        private readonly Game _game;
        /// <summary>
        /// Passed only to constructors of content-backed objects such as sprites, text, meshes,
        /// particles, masks, sound and streaming.
        /// </summary>
        private readonly IContentManager _contentManager;
        
        /// <summary>
        /// Set at the start of each BuildNodes call and read by every build function through the
        /// instance argument; indexed by the same type code as the dispatch table.
        /// </summary>
        private NodeReflectInfo[] _reflectInfos;

        /// <summary>
        /// Code 104 builds a ScreenAlignmentSceneObject, whereas BuildScreenAlignmentNode for code
        /// 18 builds a ScreenSceneObject.
        /// </summary>
        private static SceneObject BuildScreenAlignmentNode2(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ScreenAlignmentSceneObject(instance._game), array);
        }

        private static SceneObject BuildParentAlignmentNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ParentAlignmentSceneObject(instance._game), array);
        }

        private static SceneObject BuildTimeScaleModelNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TimeScaleModelSceneObject(instance._game), array);
        }

        /// <summary>
        /// Same scene object type as BuildMultilineBitmapTextNode for code 12, but constructed with
        /// entry 1 of the default tokenizer and markup collections, while code 12 uses the
        /// two-argument constructor.
        /// </summary>
        private static SceneObject BuildBitmapTextBlockNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MultilineBitmapTextSceneObject(instance._game, instance._contentManager, TokenizerCollection.DefaultTokenizer[1], MarkUpCollection.DefaultMarkup[1]), array);
        }

        /// <summary>
        /// TTF counterpart of code 67: same tokenizer and markup entries, same scene object type as
        /// code 13.
        /// </summary>
        private static SceneObject BuildTtfTextBlockNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MultilineTtfTextSceneObject(instance._game, instance._contentManager, TokenizerCollection.DefaultTokenizer[1], MarkUpCollection.DefaultMarkup[1]), array);
        }

        /// <summary>
        /// The editor widgets for codes 65 and 66 take only the game, unlike the text edit widgets
        /// for codes 35 and 36, which also receive the content manager.
        /// </summary>
        private static SceneObject BuildTextLineEditorNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TextLineEditor(instance._game), array);
        }

        private static SceneObject BuildTextBlockEditorNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TextBlockEditor(instance._game), array);
        }

        private static SceneObject BuildVertexColorModelNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new VertexColorModelSceneObject(instance._game), array);
        }

        /// <summary>
        /// Code 16 creates a plain SceneObject, which here only receives copied properties and
        /// attached children.
        /// </summary>
        private static SceneObject BuildContainerNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new SceneObject(instance._game), array);
        }

        private static SceneObject BuildRasterizerNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new RasterizerSceneObject(instance._game), array);
        }

        /// <summary>
        /// Mesh codes 52, 3, 83 and 84 go through CopyFields and attach children normally; only the
        /// skinner codes use CopySkinnerFields.
        /// </summary>
        private static SceneObject BuildMeshNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MeshSceneObject(instance._game, instance._contentManager), array);
        }

        /// <summary>
        /// Casts to ContainerResource so CopySkinnerFields can read Children; BuildNodes has
        /// already cast the same resource before dispatch, so this cast sees a ContainerResource.
        /// </summary>
        private static SceneObject BuildSkinnerNode(NodeBuilder instance, NodeResource resource, NodeArray array) {
            var node = (ContainerResource) resource;
            return CopySkinnerFields(instance._reflectInfos, node, new SkinnerSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildTexturedMeshNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TexturedMeshSceneObject(instance._game, instance._contentManager), array);
        }

        /// <summary>
        /// Same flow as BuildSkinnerNode, with a textured skinner object as the target.
        /// </summary>
        private static SceneObject BuildTexturedSkinnerNode(NodeBuilder instance, NodeResource resource, NodeArray array) {
            var node = (ContainerResource) resource;
            return CopySkinnerFields(instance._reflectInfos, node, new TexturedSkinnerSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildQuadMeshNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new QuadMeshSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildTexturedQuadMeshNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TexturedQuadMeshSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildGlowNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new GlowSceneObject(instance._game), array);
        }       
 
        private static SceneObject BuildBlurNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new BlurSceneObject(instance._game), array);
        }

        private static SceneObject BuildGlow2Node(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new Glow2SceneObject(instance._game), array);
        }

        private static SceneObject BuildBlur2Node(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new Blur2SceneObject(instance._game), array);
        }

        private static SceneObject BuildTtfTextEditNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TtfTextEdit(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildBitmapTextEditNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new BitmapTextEdit(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildCheckBoxNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new CheckBox(instance._game), array);
        }

        private static SceneObject BuildButtonNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new Button(instance._game), array);
        }

        private static SceneObject BuildProgressNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ProgressBar(instance._game), array);
        }

        private static SceneObject BuildMaskTextureNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MaskTextureSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildMultiMaskTextureNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MultiMaskTextureSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildRenderTargetNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new RenderTargetSceneObject(instance._game), array);
        }

        private static SceneObject BuildScreenAlignmentNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ScreenSceneObject(instance._game), array);
        }

        private static SceneObject BuildParticleNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ParticleSceneObject(instance._game, instance._contentManager), array);
        }
        
        private static SceneObject BuildParticle2Node(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new Particle2SceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildVideoSpriteNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new VideoSpriteSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildBitmapTextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new BitmapTextSceneObject(instance._game, instance._contentManager), array);
        }

        /// <summary>
        /// Passes 2 as an extra constructor argument; the code 42 builder below uses
        /// LayeredBitmap3TextSceneObject with no such argument.
        /// </summary>
        private static SceneObject BuildLayeredBitmap2TextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new LayeredBitmap2TextSceneObject(instance._game, instance._contentManager, 2), array);
        }

        private static SceneObject BuildLayeredBitmap3TextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new LayeredBitmap3TextSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildTtfTextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TtfTextSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildTextureRendererNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TextureRendererSceneObject(instance._game), array);
        }

        private static SceneObject BuildNinePatchNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new NinePatchSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildTileNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TileSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildSpriteNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new SpriteSceneObject(instance._game, instance._contentManager), array);
        }

        /// <summary>
        /// Code 12 uses the two-argument constructor; compare code 67 above, which also passes a
        /// tokenizer and markup.
        /// </summary>
        private static SceneObject BuildMultilineBitmapTextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MultilineBitmapTextSceneObject(instance._game, instance._contentManager), array);
        }

        private static SceneObject BuildMultilineTtfTextNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new MultilineTtfTextSceneObject(instance._game, instance._contentManager), array);
        }

        /// <summary>
        /// Streaming and sound objects are created with ComponentLifeMode.Manual; no other builder
        /// in this table chooses a life mode.
        /// </summary>
        private static SceneObject BuildStreamingNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new StreamingSceneObject(instance._game, instance._contentManager, ComponentLifeMode.Manual), array);
        }

        private static SceneObject BuildSoundNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new SoundSceneObject(instance._game, instance._contentManager, ComponentLifeMode.Manual), array);
        }

        /// <summary>
        /// Takes two strategies from the Segments collection, entries 2 and then 1 in that argument
        /// order; the Elements collection of the same name used below is a different type.
        /// </summary>
        private static SceneObject BuildLinearLayoutGroupNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new LinearLayoutGroupSceneObject(instance._game, Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[2], Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[1]), array);
        }

        /// <summary>
        /// The cast to AbstractItemArray&lt;AbstractStrategy&gt; makes that type's indexer resolve
        /// entry 0 of the Elements strategy collection.
        /// </summary>
        private static SceneObject BuildLayoutGroupNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new LayoutGroupSceneObject(instance._game, ((AbstractItemArray<Evtero.Layouts.Elements.AbstractStrategy>) Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection)[0]), array);
        }

        /// <summary>
        /// The layout element and projection builders from here to the end take only the game and
        /// no content manager.
        /// </summary>
        private static SceneObject BuildRasterizerLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new RasterizerLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildSpriteLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new SpriteLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildTextLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TextLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildTextBlockLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new TextBlockLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildSetBoundsLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new SetBoundsLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildBoundsLayoutElementNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new BoundsLayoutElementSceneObject(instance._game), array);
        }

        private static SceneObject BuildProjectionBoundsNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ProjectionBoundsSceneObject(instance._game), array);
        }

        private static SceneObject BuildProjectionSizeNode(NodeBuilder instance, ContainerResource resource, NodeArray array) {
            return CopyFields(instance._reflectInfos, resource, new ProjectionSizeSceneObject(instance._game), array);
        }

        /// <summary>
        /// Only stores dependencies; nothing is built until BuildNodes is called.
        /// </summary>
        public NodeBuilder(Game game, IContentManager manager) {
            _game = game;
            _contentManager = manager;
        }

        /// <summary>
        /// nodeIndices lists which resources to build and in what order; slot i of the result holds
        /// the object built from nodeResources[nodeIndices[i]].
        /// </summary>
        public NodeBuilderResult BuildNodes(NodeReflectInfo[] reflectInfos, UnsafeArray<int> nodeIndices, NodeResource[] nodeResources) {
            // Stored before the empty check, so the previous call's reflect info is replaced even
            // when nothing is built.
            _reflectInfos = reflectInfos;
            var result = new NodeBuilderResult();
            // With no resources the result comes back with Nodes and Root left at their default
            // values.
            if (nodeResources == null || nodeResources.Length == 0) {
                return result;
            }

            // Sized by nodeIndices, not nodeResources, so a resource absent from the index list is
            // skipped and one listed twice is built twice as separate objects.
            var array = new NodeArray {
                Nodes = new SceneObject[nodeIndices.Length]
            };

            // Example: with leaf A, leaf B and parent P at slots 0, 1 and 2, P's child offsets are
            // 2 and 1, which resolve to slots 0 and 1, both already built.
            for (var i = 0; i < nodeIndices.Length; i++) {
                var currNode = (ContainerResource) nodeResources[nodeIndices[i]];
                // Set before invoking so the build function can resolve child offsets relative to
                // this slot. Slot i itself is written only after the function returns, so an
                // offset of 0 would read null.
                array.CurrentIndex = i;
                // The cast to ContainerResource throws InvalidCastException for any other resource
                // type, and the table lookup uses the same type code that CopyFields later uses
                // for reflect info.
                array.Nodes[i] = NodeBuildFunctions[currNode.NodeType.Type].Invoke(this, currNode, array);
            }

            result.Nodes = array.Nodes;
            // The last slot is taken as the root, so a post-order list puts the root last; an
            // empty nodeIndices with non-empty resources makes this index -1 and throws
            // IndexOutOfRangeException.
            result.Root = array.Nodes[array.Nodes.Length - 1];
            return result;
        }

        /// <summary>
        /// PropertiesIndices and PropertiesValue are parallel arrays: entry j picks a holder by
        /// index within the holders for this node type. Example: indices [3, 0] with values [a, b]
        /// give holder 3 the value a and holder 0 the value b. The loop is bounded by the values
        /// array, so the indices array must be at least as long.
        /// </summary>
        private static SceneObject CopyFields(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource, SceneObject node) {
            var type = nodeResource.NodeType;
            var propertyHolders = reflectInfos[type.Type].PropertyHolder;
            var propertyIndices = nodeResource.PropertiesIndices;
            var values = nodeResource.PropertiesValue;
            for (var j = 0; j < values.Length; j++) {
                var currPropertyHolder = propertyHolders[propertyIndices[j]];
                // A null holder slot skips its value with no error, so that property is simply not
                // set on the node.
                currPropertyHolder?.SetObject(node, values[j]);
            }

            return node;
        }

        /// <summary>
        /// Copies properties first, then attaches children in the order listed in Children. Each
        /// entry is a backward offset: children[j] = 2 at CurrentIndex 5 attaches slot 3. An offset
        /// must lie between 1 and CurrentIndex to reach a node that is already built.
        /// </summary>
        private static SceneObject CopyFields(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource,
            SceneObject node, NodeArray array) {
            CopyFields(reflectInfos, nodeResource, node);
            var children = nodeResource.Children;
            for (var j = 0; j < children.Length; j++) {
                node.AddChild(array.Nodes[array.CurrentIndex - children[j]]);
            }

            return node;
        }

        /// <summary>
        /// Here children are bones: the TransformModel of each referenced earlier node is collected
        /// in Children order, and none of those nodes is attached with AddChild. Example: at
        /// CurrentIndex 7 with children [1, 4], the bones are the transform models of slots 6 and
        /// 3.
        /// </summary>
        private static SceneObject CopySkinnerFields(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource, AbstractSkinnedMeshRendererSceneObject node, NodeArray array) {
            var children = nodeResource.Children;
            var bones = new TransformModel[children.Length];
            for (var j = 0; j < children.Length; j++) {
                bones[j] = array.Nodes[array.CurrentIndex - children[j]].TransformModel;
            }

            // BoneModels is assigned before properties are copied, so any property setter runs
            // with the bones already in place.
            node.BoneModels = bones;
            CopyFields(reflectInfos, nodeResource, node);
            return node;
        }
    }
}
