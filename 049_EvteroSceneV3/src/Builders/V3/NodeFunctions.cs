/*
 * Maps each scene node type id to a build delegate, a property map and a method map, held in three
 * arrays of equal length that are allocated once per instance. A build delegate receives a
 * NodeBuildContext, the node's NodeResource and the NodeArray of nodes built so far. It constructs
 * the matching GameComponent from the context's game and content manager, then passes it to
 * CopyFields or to one of the container variants. CopyFields applies the resource's stored
 * property values through the reflection holders for that node type. The container variants first
 * attach child nodes, or for skinners collect their transform models, found at offsets back from
 * the array's current index, so children must already be built before their parent. Subclasses
 * reserve extra slots through the protected constructor and fill them with RegisterFunctions.
 */
using System;
using Evtero.Models;
using Evtero.Utils;
using Evtero.Layouts;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Resource.Scene.V3;
using Evtero.Components;
using Evtero.Layouts.Segments;
using Evtero.Layouts.Elements;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.Builders.V3;
using Evtero.Text;

namespace Evtero.Scene.V3.Builders.V3
{
	/// <summary>
	/// The three readonly arrays keep their length for the instance's whole life; only their
	/// elements change, and only through RegisterFunctions after construction.
	/// </summary>
	public class NodeFunctions
	{
		/// <summary>
		/// Default functions.
		/// </summary>
		public static NodeFunctions DefaultFunctions = new NodeFunctions();

		#region Fields
		/// <summary>
		/// Entry i builds the component for node type i. Internal types use indices below
		/// InternalTypeCount and registered user types use the slots after them. Any slot that is
		/// never assigned stays null, and invoking a null delegate throws NullReferenceException.
		/// </summary>
		public readonly Func<NodeBuildContext, NodeResource, NodeArray, GameComponent>[] BuildFunctions;
		/// <summary>
		/// Uses the same index as BuildFunctions, so entry i describes the properties of the node
		/// built by BuildFunctions[i]. Several type ids are given the same node class's map, and
		/// unassigned slots are null.
		/// </summary>
		public readonly PropertyMap[] PropertyMaps;
		/// <summary>
		/// Only a small set of type ids receive a method map; GetMethodMaps leaves every other
		/// entry, including all user slots, null.
		/// </summary>
		public readonly MethodMap[] MethodMaps;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="NodeFunctions"/> class.
		/// </summary>
		public NodeFunctions() : this(0)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeFunctions"/> class.
		/// </summary>
		/// <param name="customNodeCount">Custom node count.</param>
		protected NodeFunctions(int customNodeCount)
		{
			// All three arrays get the same length, InternalTypeCount plus customNodeCount, so one
			// index addresses the same node type in each. The parameterless constructor passes 0,
			// which leaves no room for user types. With customNodeCount 3, user ids UserTypes
			// through UserTypes + 2 fit into the last three slots.
			this.BuildFunctions = CreateNodeBuildFunctions(NodeTypeResource.InternalTypeCount + customNodeCount);
			this.PropertyMaps = GetPropertyMaps(NodeTypeResource.InternalTypeCount + customNodeCount);
			this.MethodMaps = GetMethodMaps(NodeTypeResource.InternalTypeCount + customNodeCount);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Allocates the array at full size, including user slots, and fills only the internal ids
		/// listed below. Type ids that are not listed, and all user slots, keep null until
		/// RegisterFunctions fills them.
		/// </summary>
		private static PropertyMap[] GetPropertyMaps(int nodeCount)
		{
			var propertyTypes = new PropertyMap[nodeCount];
			propertyTypes[NodeTypeResource.AbstractNodeType] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.SoundNodeType] = SoundNode.PropertyMap;
			propertyTypes[NodeTypeResource.StreamingNodeType] = StreamingNode.PropertyMap;
			propertyTypes[NodeTypeResource.MultilineBitmapTextNodeType] = MultilineBitmapTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.MultilineTtfTextNodeType] = MultilineTtfTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.SpriteNodeType] = SpriteNode.PropertyMap;
			propertyTypes[NodeTypeResource.TileNodeType] = TileNode.PropertyMap;
			propertyTypes[NodeTypeResource.NinePatchNodeType] = NinePatchNode.PropertyMap;
			propertyTypes[NodeTypeResource.VideoSpriteNodeType] = VideoSpriteNode.PropertyMap;
			propertyTypes[NodeTypeResource.ParticleNodeType] = ParticleNode.PropertyMap;
			// ParticleNode2D shares both the property map and the builder of ParticleNodeType, so
			// the two ids produce the same kind of node.
			propertyTypes[NodeTypeResource.ParticleNode2D] = ParticleNode.PropertyMap;

			// ScreenAlignmentNodeType and ScreenAlignment are aliases: both use
			// ScreenAlignmentNode's map and BuildScreenAlignmentNode.
			propertyTypes[NodeTypeResource.ScreenAlignmentNodeType] = ScreenAlignmentNode.PropertyMap;
			propertyTypes[NodeTypeResource.ScreenAlignment] = ScreenAlignmentNode.PropertyMap;
			propertyTypes[NodeTypeResource.ParentAlignment] = AbstractAlignmentNode.PropertyMap;
			// The container, control and render-state ids are built as their own node classes but
			// are given AbstractNode's map here.
			propertyTypes[NodeTypeResource.ContainerNodeType] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.ControlNodeType] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.RenderStateNodeType] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.ColorCorrectionNodeType] = ColorCorrectionNode.PropertyMap;

			propertyTypes[NodeTypeResource.TextureRendererNodeType] = TextureNode.PropertyMap;
			propertyTypes[NodeTypeResource.BitmapTextNodeType] = BitmapTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.BitmapTextNode2] = BitmapTextNode2.PropertyMap;
			propertyTypes[NodeTypeResource.TtfTextNodeType] = TtfTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.TtfTextNode2] = TtfTextNode2.PropertyMap;
			propertyTypes[NodeTypeResource.RenderTargetNodeType] = RenderTargetNode.PropertyMap;
			propertyTypes[NodeTypeResource.MaskTextureNodeType] = MaskTextureNode.PropertyMap;

			propertyTypes[NodeTypeResource.WidgetNodeType] = WidgetNode.PropertyMap;
			// Button and check box ids are built as different classes but share
			// AbstractButtonNode's map.
			propertyTypes[NodeTypeResource.ButtonNodeType] = AbstractButtonNode.PropertyMap;
			propertyTypes[NodeTypeResource.CheckBoxNodeType] = AbstractButtonNode.PropertyMap;
			propertyTypes[NodeTypeResource.TtfTextEditNodeType] = TtfTextEditNode.PropertyMap;
			propertyTypes[NodeTypeResource.BitmapTextEditNodeType] = BitmapTextEditNode.PropertyMap;

			// C# keeps static members per closed generic type, so this reads the map of the
			// instantiation with exactly these type arguments; other arguments would name a
			// different closed type with its own static members.
			propertyTypes[NodeTypeResource.TexturedMeshType] = TexturedMeshNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>.PropertyMap;
			propertyTypes[NodeTypeResource.SkinnerType] = SkinnerNode<SkinnedPositionInterpolator, SkinnedUvInterpolator>.PropertyMap;
			propertyTypes[NodeTypeResource.TexturedSkinnerType] = TexturedSkinnerNode<SkinnedPositionInterpolator, SkinnedUvInterpolator>.PropertyMap;
			propertyTypes[NodeTypeResource.BoneType] = AbstractNode.PropertyMap;

			propertyTypes[NodeTypeResource.ProgressBarNodeType] = ProgressBarNode.PropertyMap;
			propertyTypes[NodeTypeResource.GlowNodeType] = GlowNode.PropertyMap;
			propertyTypes[NodeTypeResource.BlurNodeType] = BlurNode.PropertyMap;
			propertyTypes[NodeTypeResource.GlowNode2] = GlowNode.PropertyMap;
			propertyTypes[NodeTypeResource.BlurNode2] = BlurNode.PropertyMap;
			// BitmapTextNode3 is built as a plain TextureNode by BuildTextureNode, so it uses
			// TextureNode's map.
			propertyTypes[NodeTypeResource.BitmapTextNode3] = TextureNode.PropertyMap;
			propertyTypes[NodeTypeResource.LayeredBitmap2TextNode] = LayeredBitmap2TextNode.PropertyMap;
			propertyTypes[NodeTypeResource.LayeredBitmap3TextNode] = LayeredBitmap3TextNode.PropertyMap;

			propertyTypes[NodeTypeResource.LinearLayoutGroupNode] = LinearLayoutGroupNode.PropertyMap;
			propertyTypes[NodeTypeResource.LayoutGroupNode] = LayoutGroupNode.PropertyMap;
			// The node built for this id is SpriteLayoutElementNode, while its map comes from the
			// generic LayoutElementNode closed over SpriteLayoutElement.
			propertyTypes[NodeTypeResource.SpriteLayoutElementNode] = LayoutElementNode<SpriteLayoutElement>.PropertyMap;
			propertyTypes[NodeTypeResource.TextLayoutElementNode] = TextLayoutElementNode.PropertyMap;
			propertyTypes[NodeTypeResource.TextBlockLayoutElementNode] = TextBlockLayoutElementNode.PropertyMap;
			propertyTypes[NodeTypeResource.SetBoundsLayoutElementNode] = SetBoundsLayoutElementNode.PropertyMap;
			propertyTypes[NodeTypeResource.SetTouchAreaLayoutElementNode] = SetTouchAreaLayoutElementNode.PropertyMap;	
			propertyTypes[NodeTypeResource.BoundsLayoutElementNode] = BoundsLayoutElementNode.PropertyMap;
			propertyTypes[NodeTypeResource.MeshNodeType] = MeshNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>.PropertyMap;
			propertyTypes[NodeTypeResource.RasterizerNode] = RasterizerNode.PropertyMap;

			propertyTypes[NodeTypeResource.SpriteScrollBarNode] = SpriteScrollBarNode.PropertyMap;
			// The NinePatchScrollBar id is built as a NinePatchScrollBarNode but is given
			// SpriteContentScrollBarNode's map.
			propertyTypes[NodeTypeResource.NinePatchScrollBar] = SpriteContentScrollBarNode.PropertyMap;
			propertyTypes[NodeTypeResource.TileScrollBar] = TileScrollBarNode.PropertyMap;

			propertyTypes[NodeTypeResource.MultiMaskTextureNodeType] = MultiMaskTextureNode.PropertyMap;
			propertyTypes[NodeTypeResource.VertexColorModelNodeType] = VertexColorModelNode.PropertyMap;
			propertyTypes[NodeTypeResource.LightMapRendererNodeType] = LightMapRendererNode.PropertyMap;
			propertyTypes[NodeTypeResource.LightMapNodeType] = LightMapNode.PropertyMap;
			propertyTypes[NodeTypeResource.RasterizerLayoutElementNode] = RasterizerLayoutElementNode.PropertyMap;
			propertyTypes[NodeTypeResource.DefaultCursorNode] = DefaultCursorView.PropertyMap;
			// The line and block editor ids differ only in the cursor and provider type arguments
			// of the generic editor whose map they read; each pairing is its own closed type.
			propertyTypes[NodeTypeResource.SimpleLineEditorNode] = AbstractTextEditorNode<VisualLineCursor, GlyphLineProvider>.PropertyMap;
			propertyTypes[NodeTypeResource.SimpleBlockEditorNode] = AbstractTextEditorNode<VisualBlockCursor, GlyphBlockProvider>.PropertyMap;
			// The text block ids reuse the multiline text maps of the classes their builders
			// create; the builders only add a tokenizer and a markup to the constructor call.
			propertyTypes[NodeTypeResource.BitmapTextBlockNodeType] = MultilineBitmapTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.BitmapTextBlockNode2] = MultilineBitmapTextNode2.PropertyMap;
			propertyTypes[NodeTypeResource.TtfTextBlockNodeType] = MultilineTtfTextNode.PropertyMap;
			propertyTypes[NodeTypeResource.TtfTextBlockNode2] = MultilineTtfTextNode2.PropertyMap;
			propertyTypes[NodeTypeResource.ProjectionBoundsNode] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.ProjectionSizeNodeType] = ProjectionSizeNode.PropertyMap;
			propertyTypes[NodeTypeResource.RenderStatesControlNode] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.TimeScaleModelNodeType] = TimeScaleModelNode.PropertyMap;
			propertyTypes[NodeTypeResource.QuadMehsNode] = QuadMeshNode.PropertyMap;
			propertyTypes[NodeTypeResource.TexturedQuadMeshNode] = TexturedQuadMeshNode.PropertyMap;
			propertyTypes[NodeTypeResource.ScrollAreaNode] = ScrollAreaNode.PropertyMap;
			propertyTypes[NodeTypeResource.TableNode] = TableNode.PropertyMap;
			propertyTypes[NodeTypeResource.DisplacementTextureSheetNode] = DisplacementTextureSheetNode.PropertyMap;
			propertyTypes[NodeTypeResource.EdgeMaskTextureNode] = EdgeMaskTextureNode.PropertyMap;
			propertyTypes[NodeTypeResource.SdfNode] = SdfNode.PropertyMap;
			propertyTypes[NodeTypeResource.InverseKinematic3Node] = InverseKinematic3Node.PropertyMap;
			propertyTypes[NodeTypeResource.InverseKinematic2Node] = InverseKinematic2Node.PropertyMap;
			propertyTypes[NodeTypeResource.BlendTransformNode] = BlendTransformNode.PropertyMap;
			propertyTypes[NodeTypeResource.TransformInheritanceNode] = TransformInheritanceNode.PropertyMap;
			propertyTypes[NodeTypeResource.ReferenceModelNode] = AbstractNode.PropertyMap;
			propertyTypes[NodeTypeResource.FlushNode] = FlushNode.PropertyMap;
			
			// For the nine combined scroll bar ids, the map follows the outer renderer only.
			// Nine-patch renderers use AbstractScrollBarNode2, tile renderers
			// TileRendererScrollBarNode2 and sprite renderers SpriteRendererScrollBarNode2,
			// whatever inner bar kind is wrapped.
			propertyTypes[NodeTypeResource.NinePatchRendererSpriteScroll] = AbstractScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.NinePatchRendererNinePatchScroll] = AbstractScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.NinePatchRendererTileScroll] = AbstractScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.TileRendererSpriteScroll] = TileRendererScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.TileRendererNinePatchScroll] = TileRendererScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.TileRendererTileScroll] = TileRendererScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.SpriteRendererSpriteScroll] = SpriteRendererScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.SpriteRendererNinePatchScroll] = SpriteRendererScrollBarNode2.PropertyMap;
			propertyTypes[NodeTypeResource.SpriteRendererTileScroll] = SpriteRendererScrollBarNode2.PropertyMap;
			return propertyTypes;
		}

		/// <summary>
		/// Fills 14 entries: the two sound ids share SoundPlayerNode's map, the two particle ids
		/// share ParticleRendererNode's, the render target id gets its own, and nine container-like
		/// ids share ContainerNode's. All other entries stay null.
		/// </summary>
		private static MethodMap[] GetMethodMaps(int nodeCount)
		{
			var methodTypes = new MethodMap[nodeCount];
			methodTypes[NodeTypeResource.SoundNodeType] = SoundPlayerNode.MethodMap;
			methodTypes[NodeTypeResource.StreamingNodeType] = SoundPlayerNode.MethodMap;
			methodTypes[NodeTypeResource.ParticleNodeType] = ParticleRendererNode.MethodMap;
			methodTypes[NodeTypeResource.ParticleNode2D] = ParticleRendererNode.MethodMap;
			methodTypes[NodeTypeResource.ControlNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.WidgetNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.ButtonNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.CheckBoxNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.TtfTextEditNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.BitmapTextEditNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.RenderTargetNodeType] = RenderTargetNode.MethodMap;
			methodTypes[NodeTypeResource.ContainerNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.RenderStateNodeType] = ContainerNode.MethodMap;
			methodTypes[NodeTypeResource.RenderStatesControlNode] = ContainerNode.MethodMap;
			return methodTypes;
		}

		/// <summary>
		/// Creates the node build functions.
		/// </summary>
		/// <returns>The node build functions.</returns>
		private static Func<NodeBuildContext, NodeResource, NodeArray, GameComponent>[] CreateNodeBuildFunctions(int nodeCount)
		{
			// Each assignment converts a static method group to a delegate. The aliased ids
			// ParticleNode2D, ScreenAlignment, GlowNode2 and BlurNode2 point at the same builders
			// as their primary ids.
			var buildFunctions = new Func<NodeBuildContext, NodeResource, NodeArray, GameComponent>[nodeCount];
			buildFunctions[NodeTypeResource.AbstractNodeType] = BuildAbstractNode;
			buildFunctions[NodeTypeResource.SoundNodeType] = BuildSoundNode;
			buildFunctions[NodeTypeResource.StreamingNodeType] = BuildStreamingNode;
			buildFunctions[NodeTypeResource.MultilineBitmapTextNodeType] = BuildMultilineBitmapTextNode;
			buildFunctions[NodeTypeResource.MultilineTtfTextNodeType] = BuildMultilineTtfTextNode;
			buildFunctions[NodeTypeResource.SpriteNodeType] = BuildSpriteNode;
			buildFunctions[NodeTypeResource.TileNodeType] = BuildTileNode;
			buildFunctions[NodeTypeResource.NinePatchNodeType] = BuildNinePatchNode;
			buildFunctions[NodeTypeResource.VideoSpriteNodeType] = BuildVideoSpriteNode;
			buildFunctions[NodeTypeResource.ParticleNodeType] = BuildParticleNode;
			buildFunctions[NodeTypeResource.ParticleNode2D] = BuildParticleNode;

			buildFunctions[NodeTypeResource.ScreenAlignmentNodeType] = BuildScreenAlignmentNode;
			buildFunctions[NodeTypeResource.ScreenAlignment] = BuildScreenAlignmentNode;
			buildFunctions[NodeTypeResource.ParentAlignment] = BuildParentAlignmentNode;
			buildFunctions[NodeTypeResource.ContainerNodeType] = BuildContainerNode;
			buildFunctions[NodeTypeResource.RenderStateNodeType] = BuildRenderStateNode;
			buildFunctions[NodeTypeResource.ControlNodeType] = BuildControlNode;
			buildFunctions[NodeTypeResource.TextureRendererNodeType] = BuildTextureRendererNode;
			buildFunctions[NodeTypeResource.BitmapTextNodeType] = BuildBitmapTextNode;
			buildFunctions[NodeTypeResource.BitmapTextNode2] = BuildBitmapTextNode2;
			buildFunctions[NodeTypeResource.TtfTextNodeType] = BuildTtfTextNode;
			buildFunctions[NodeTypeResource.TtfTextNode2] = BuildTtfTextNode2;
			buildFunctions[NodeTypeResource.RenderTargetNodeType] = BuildRenderTargetNode;
			buildFunctions[NodeTypeResource.MaskTextureNodeType] = BuildMaskTextureNode;
			buildFunctions[NodeTypeResource.ColorCorrectionNodeType] = BuildColorCorrectionNode;
			buildFunctions[NodeTypeResource.WidgetNodeType] = BuildWidgetNode;
			buildFunctions[NodeTypeResource.ButtonNodeType] = BuildButtonNode;
			buildFunctions[NodeTypeResource.CheckBoxNodeType] = BuildCheckBoxNode;
			buildFunctions[NodeTypeResource.TtfTextEditNodeType] = BuildTtfTextEditNode;
			buildFunctions[NodeTypeResource.BitmapTextEditNodeType] = BuildBitmapTextEditNode;
			buildFunctions[NodeTypeResource.TexturedMeshType] = BuildTexturedMeshNode;
			buildFunctions[NodeTypeResource.TexturedSkinnerType] = BuildTexturedSkinnerNode;
			buildFunctions[NodeTypeResource.SkinnerType] = BuildSkinnerNode;
			buildFunctions[NodeTypeResource.BoneType] = BuildBoneNode;
			buildFunctions[NodeTypeResource.ProgressBarNodeType] = BuildProgressNode;
			buildFunctions[NodeTypeResource.GlowNodeType] = BuildGlowNode;
			buildFunctions[NodeTypeResource.BlurNodeType] = BuildBlurNode;
			buildFunctions[NodeTypeResource.GlowNode2] = BuildGlowNode;
			buildFunctions[NodeTypeResource.BlurNode2] = BuildBlurNode;
			// SoundModelNodeType gets a builder here, while GetPropertyMaps assigns it no map, so
			// its PropertyMaps entry stays null.
			buildFunctions[NodeTypeResource.SoundModelNodeType] = BuildSoundModelNode;
			// BitmapTextNode3 is built by BuildTextureNode as a plain TextureNode, not as a bitmap
			// text class.
			buildFunctions[NodeTypeResource.BitmapTextNode3] = BuildTextureNode;
			buildFunctions[NodeTypeResource.LayeredBitmap2TextNode] = BuildLayeredBitmap2TextNode;
			buildFunctions[NodeTypeResource.LayeredBitmap3TextNode] = BuildLayeredBitmap3TextNode;
			buildFunctions[NodeTypeResource.LinearLayoutGroupNode] = BuildLinearLayoutGroupNode;
			buildFunctions[NodeTypeResource.LayoutGroupNode] = BuildLayoutGroupNode;
			buildFunctions[NodeTypeResource.SpriteLayoutElementNode] = BuildSpriteLayoutElementNode;
			buildFunctions[NodeTypeResource.TextLayoutElementNode] = BuildTextLayoutElementNode;
			buildFunctions[NodeTypeResource.TextBlockLayoutElementNode] = BuildTextBlockLayoutElementNode;
			buildFunctions[NodeTypeResource.SetBoundsLayoutElementNode] = BuildSetBoundsLayoutElementNode;
			buildFunctions[NodeTypeResource.SetTouchAreaLayoutElementNode] = BuildSetTouchAreaLayoutElementNode;
			buildFunctions[NodeTypeResource.BoundsLayoutElementNode] = BuildBoundsLayoutElementNode;
			buildFunctions[NodeTypeResource.ProjectionBoundsNode] = BuildProjectionBoundsNode;
			buildFunctions[NodeTypeResource.ProjectionSizeNodeType] = BuildProjectionSizeNode;
			buildFunctions[NodeTypeResource.MeshNodeType] = BuildMeshNode;
			buildFunctions[NodeTypeResource.RasterizerNode] = BuildRasterizerNode;
			// The three single scroll bar builders accept both plain and container resources, so a
			// resource for these ids may or may not carry children.
			buildFunctions[NodeTypeResource.SpriteScrollBarNode] = BuildSpriteScollBarNode;
			buildFunctions[NodeTypeResource.NinePatchScrollBar] = BuildNinePatchScollBarNode;
			buildFunctions[NodeTypeResource.TileScrollBar] = BuildTileScollBarNode;
			buildFunctions[NodeTypeResource.MultiMaskTextureNodeType] = BuildMultiMaskTextureNode;
			buildFunctions[NodeTypeResource.VertexColorModelNodeType] = BuildVertexColorModelNode;
			buildFunctions[NodeTypeResource.LightMapRendererNodeType] = BuildLightMapRendererNode;
			buildFunctions[NodeTypeResource.LightMapNodeType] = BuildLightMapNode;
			buildFunctions[NodeTypeResource.RasterizerLayoutElementNode] = BuildRasterizerLayoutElementNode;
			buildFunctions[NodeTypeResource.DefaultCursorNode] = BuildDefaultCursorNode;
			// The simple line and block editor ids build TextLineEditorNode and
			// TextBlockEditorNode respectively.
			buildFunctions[NodeTypeResource.SimpleLineEditorNode] = BuildTextLineEditorNode;
			buildFunctions[NodeTypeResource.SimpleBlockEditorNode] = BuildTextBlockEditorNode;
			buildFunctions[NodeTypeResource.BitmapTextBlockNodeType] = BuildBitmapTextBlockNode;
			buildFunctions[NodeTypeResource.BitmapTextBlockNode2] = BuildBitmapTextBlockNode2;
			buildFunctions[NodeTypeResource.TtfTextBlockNodeType] = BuildTtfTextBlockNode;
			buildFunctions[NodeTypeResource.TtfTextBlockNode2] = BuildTtfTextBlockNode2;
			buildFunctions[NodeTypeResource.RenderStatesControlNode] = BuildRenderStatesControlNode;
			buildFunctions[NodeTypeResource.TimeScaleModelNodeType] = BuildTimeScaleModelNode;
			buildFunctions[NodeTypeResource.QuadMehsNode] = BuildQuadMeshNode;
			buildFunctions[NodeTypeResource.TexturedQuadMeshNode] = BuildTexturedQuadMeshNode;
			buildFunctions[NodeTypeResource.ScrollAreaNode] = BuildScrollAreaNode;
			buildFunctions[NodeTypeResource.TableNode] = BuildTableNode;
			buildFunctions[NodeTypeResource.DisplacementTextureSheetNode] = BuilDisplacementTextureSheetNode;
			buildFunctions[NodeTypeResource.EdgeMaskTextureNode] = BuildEdgeMaskTextureNode;
			buildFunctions[NodeTypeResource.SdfNode] = BuildSdfNode;
			buildFunctions[NodeTypeResource.InverseKinematic3Node] = BuildIk3Node;
			buildFunctions[NodeTypeResource.InverseKinematic2Node] = BuildIk2Node;
			buildFunctions[NodeTypeResource.BlendTransformNode] = BuildBlendTransformNode;
			buildFunctions[NodeTypeResource.TransformInheritanceNode] = BuildTransformInheritanceNode;
			buildFunctions[NodeTypeResource.ReferenceModelNode] = BuildReferenceModelNode;
			buildFunctions[NodeTypeResource.FlushNode] = BuildFlushNode;
			
			// Each combined id pairs an outer renderer with an inner bar kind. For example,
			// NinePatchRendererSpriteScroll builds a NinePatchRendererScrollBarNode2 that wraps a
			// SpriteScrollBarNode.
			buildFunctions[NodeTypeResource.NinePatchRendererSpriteScroll] = BuildNinePatchRendererSpriteScrollBarNode;
			buildFunctions[NodeTypeResource.NinePatchRendererNinePatchScroll] = BuildNinePatchRendererNinePatchScrollBarNode;
			buildFunctions[NodeTypeResource.NinePatchRendererTileScroll] = BuildNinePatchRendererTileScrollBarNode;
			buildFunctions[NodeTypeResource.TileRendererSpriteScroll] = BuildTileRendererSpriteScrollBarNode;
			buildFunctions[NodeTypeResource.TileRendererNinePatchScroll] = BuildTileRendererNinePatchScrollBarNode;
			buildFunctions[NodeTypeResource.TileRendererTileScroll] = BuildTileRendererTileScrollBarNode;
			buildFunctions[NodeTypeResource.SpriteRendererSpriteScroll] = BuildSpriteRendererSpriteScrollBarNode;
			buildFunctions[NodeTypeResource.SpriteRendererNinePatchScroll] = BuildSpriteRendererNinePatchScrollBarNode;
			buildFunctions[NodeTypeResource.SpriteRendererTileScroll] = BuildSpriteRendererTileScrollBarNode;
			return buildFunctions;
		}

		#region Specific nodes
		/// <summary>
		/// Container builders cast straight to ContainerResource, so a non-container resource for
		/// this id throws InvalidCastException. The child count goes to the constructor, and
		/// CopyFieldsWithChildren then attaches the already built children before it applies
		/// properties.
		/// </summary>
		private static GameComponent BuildTextLineEditorNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TextLineEditorNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Block counterpart of BuildTextLineEditorNode, with the same container requirement and
		/// the same child handling.
		/// </summary>
		private static GameComponent BuildTextBlockEditorNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TextBlockEditorNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container node built from the game only, with no content manager; the child count sizes
		/// the constructor call.
		/// </summary>
		private static GameComponent BuildVertexColorModelNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new VertexColorModelNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Same container pattern as the other builders, but this node also receives the context's
		/// content manager.
		/// </summary>
		private static GameComponent BuildMultiMaskTextureNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new MultiMaskTextureNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Leaf builder: the NodeArray is unused, and even if the resource were a ContainerResource
		/// its children would not be attached, because CopyFields only applies properties. This
		/// builder also serves GlowNode2.
		/// </summary>
		private static GameComponent BuildGlowNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new GlowNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// The node starts with Evtero.Size.Empty; it gets a different size only if the copied
		/// properties set one.
		/// </summary>
		private static GameComponent BuildScrollAreaNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ScrollAreaNode(context.Game, Evtero.Size.Empty, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		
		/// <summary>
		/// Passes null as the second constructor argument and the child count as the third, then
		/// attaches the children in the usual way.
		/// </summary>
		private static GameComponent BuildTableNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TableNode(context.Game, null, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Uses 'as' instead of a cast: a plain resource only gets its properties applied, while a
		/// container resource also has its children attached. The first default bar strategy and
		/// Direction.Right are passed to the constructor, and the copied properties are applied
		/// afterwards.
		/// </summary>
		private static GameComponent BuildSpriteScollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var node = new SpriteScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Nine-patch variant of BuildSpriteScollBarNode, with the same constructor defaults and
		/// the same plain-or-container handling.
		/// </summary>
		private static GameComponent BuildNinePatchScollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var node = new NinePatchScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Tile variant of BuildSpriteScollBarNode, with the same constructor defaults and the same
		/// plain-or-container handling.
		/// </summary>
		private static GameComponent BuildTileScollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var node = new TileScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}

		
		/// <summary>
		/// Container builder; the rasterizer node takes the game and the child count only.
		/// </summary>
		private static GameComponent BuildRasterizerNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new RasterizerNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Leaf builder shared by BlurNodeType and BlurNode2; the NodeArray is ignored.
		/// </summary>
		private static GameComponent BuildBlurNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new BlurNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder without a content manager; only properties are applied.
		/// </summary>
		private static GameComponent BuildLightMapRendererNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new LightMapRendererNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder that also passes the content manager; any children in the resource are
		/// ignored.
		/// </summary>
		private static GameComponent BuildLightMapNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new LightMapNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Registered under the QuadMehsNode id; builds a leaf node with the content manager.
		/// </summary>
		private static GameComponent BuildQuadMeshNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new QuadMeshNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Builds the non-generic MeshNode, while the property map for this id is read from the
		/// generic MeshNode instantiation in GetPropertyMaps.
		/// </summary>
		private static GameComponent BuildMeshNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MeshNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder with the content manager; the NodeArray is unused.
		/// </summary>
		private static GameComponent BuildTexturedQuadMeshNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TexturedQuadMeshNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder taking only the game.
		/// </summary>
		private static GameComponent BuildFlushNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new FlushNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Builds the non-generic TexturedMeshNode; its map comes from the generic TexturedMeshNode
		/// instantiation.
		/// </summary>
		private static GameComponent BuildTexturedMeshNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TexturedMeshNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// The resource must be a ContainerResource, but its children are not attached.
		/// CopySkinnerFields turns their transform models into the skinner's bone models, which is
		/// why no child count is passed to the constructor.
		/// </summary>
		private static GameComponent BuildTexturedSkinnerNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TexturedSkinnerNode(context.Game, context.ContentManager);
			var ret = CopySkinnerFields(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Untextured counterpart of BuildTexturedSkinnerNode; it likewise gives referenced
		/// children as bone models rather than attaching them.
		/// </summary>
		private static GameComponent BuildSkinnerNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new SkinnerNode(context.Game, context.ContentManager);
			var ret = CopySkinnerFields(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Bone nodes receive the child count and have their children attached through
		/// CopyBoneFields, which behaves like CopyFieldsWithChildren but takes a BoneNode.
		/// </summary>
		private static GameComponent BuildBoneNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new BoneNode(context.Game, ctor.Children.Length);
			var ret = CopyBoneFields(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder with the content manager; this id also maps to ContainerNode's method
		/// map.
		/// </summary>
		private static GameComponent BuildTtfTextEditNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TtfTextEditNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Bitmap counterpart of BuildTtfTextEditNode, with the same arguments and the same child
		/// handling.
		/// </summary>
		private static GameComponent BuildBitmapTextEditNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new BitmapTextEditNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; shares AbstractButtonNode's property map and ContainerNode's method
		/// map with the button id.
		/// </summary>
		private static GameComponent BuildCheckBoxNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new CheckBoxNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder for ButtonNodeType; the child count is passed to the constructor.
		/// </summary>
		private static GameComponent BuildButtonNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ButtonNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Registered under ProgressBarNodeType; builds a ProgressBarNode container.
		/// </summary>
		private static GameComponent BuildProgressNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ProgressBarNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder with the content manager and the child count.
		/// </summary>
		private static GameComponent BuildMaskTextureNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new MaskTextureNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Registered under DisplacementTextureSheetNode; builds a container with the content
		/// manager.
		/// </summary>
		private static GameComponent BuilDisplacementTextureSheetNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new DisplacementTextureSheetNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder with the content manager; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildEdgeMaskTextureNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new EdgeMaskTextureNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder with the content manager; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildSdfNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new SdfNode(context.Game, context.ContentManager, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Registered under InverseKinematic3Node; builds a container from the game and the child
		/// count.
		/// </summary>
		private static GameComponent BuildIk3Node(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new InverseKinematic3Node(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Registered under InverseKinematic2Node; same pattern as BuildIk3Node.
		/// </summary>
		private static GameComponent BuildIk2Node(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new InverseKinematic2Node(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children are attached before properties are applied.
		/// </summary>
		private static GameComponent BuildBlendTransformNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new BlendTransformNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children are attached before properties are applied.
		/// </summary>
		private static GameComponent BuildTransformInheritanceNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TransformInheritanceNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder whose id is given AbstractNode's property map in GetPropertyMaps.
		/// </summary>
		private static GameComponent BuildReferenceModelNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ReferenceModelNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; its id has a dedicated ColorCorrectionNode map.
		/// </summary>
		private static GameComponent BuildColorCorrectionNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ColorCorrectionNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; the widget id also maps to ContainerNode's method map.
		/// </summary>
		private static GameComponent BuildWidgetNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new WidgetNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; this is the only id whose method map is RenderTargetNode's own.
		/// </summary>
		private static GameComponent BuildRenderTargetNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new RenderTargetNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// RenderStateNodeType builds a RenderStatesNode and returns the CopyFieldsWithChildren
		/// result directly, which is the same node instance.
		/// </summary>
		private static GameComponent BuildRenderStateNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new RenderStatesNode(context.Game, ctor.Children.Length);
			return CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
		}

		/// <summary>
		/// Container builder for ControlNodeType; its property map is AbstractNode's and its method
		/// map is ContainerNode's.
		/// </summary>
		private static GameComponent BuildControlNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ControlNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildTimeScaleModelNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TimeScaleModelNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; its id uses AbstractNode's property map and ContainerNode's method
		/// map.
		/// </summary>
		private static GameComponent BuildRenderStatesControlNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new RenderStatesControlNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder for ContainerNodeType; the child count is passed to the constructor.
		/// </summary>
		private static GameComponent BuildContainerNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ContainerNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Serves both screen alignment ids; builds a container with the child count.
		/// </summary>
		private static GameComponent BuildScreenAlignmentNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ScreenAlignmentNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; its id uses AbstractAlignmentNode's map rather than a
		/// ParentAlignmentNode map.
		/// </summary>
		private static GameComponent BuildParentAlignmentNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ParentAlignmentNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Leaf builder shared by ParticleNodeType and ParticleNode2D; the content manager is
		/// passed and the NodeArray ignored.
		/// </summary>
		private static GameComponent BuildParticleNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new ParticleNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildVideoSpriteNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new  VideoSpriteNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildBitmapTextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new BitmapTextNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Passes 2 as the third constructor argument; BuildLayeredBitmap3TextNode passes no such
		/// argument.
		/// </summary>
		private static GameComponent BuildLayeredBitmap2TextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new LayeredBitmap2TextNode(context.Game, context.ContentManager, 2);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager only.
		/// </summary>
		private static GameComponent BuildLayeredBitmap3TextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new LayeredBitmap3TextNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildTtfTextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TtfTextNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildTtfTextNode2(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TtfTextNode2(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildBitmapTextNode2(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new BitmapTextNode2(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder taking only the game.
		/// </summary>
		private static GameComponent BuildTextureRendererNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TextureRendererNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder registered for BitmapTextNode3; it creates a TextureNode with the content
		/// manager.
		/// </summary>
		private static GameComponent BuildTextureNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TextureNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildNinePatchNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new NinePatchNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager.
		/// </summary>
		private static GameComponent BuildTileNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new TileNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Leaf builder with the content manager; only properties are applied.
		/// </summary>
		private static GameComponent BuildSpriteNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new SpriteNode(context.Game, context.ContentManager);
            var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Uses the two-argument constructor; the text block builders below create the same class
		/// with an added tokenizer and markup.
		/// </summary>
		private static GameComponent BuildMultilineBitmapTextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineBitmapTextNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Uses the two-argument constructor, unlike BuildTtfTextBlockNode.
		/// </summary>
		private static GameComponent BuildMultilineTtfTextNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineTtfTextNode(context.Game, context.ContentManager);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Creates the same class as BuildMultilineBitmapTextNode but passes entry 5 of the default
		/// tokenizers and entry 1 of the default markups.
		/// </summary>
		private static GameComponent BuildBitmapTextBlockNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineBitmapTextNode(context.Game, context.ContentManager, TokenizerCollection.DefaultTokenizer[5], MarkUpCollection.DefaultMarkup[1]);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Version 2 class with the same tokenizer and markup entries as BuildBitmapTextBlockNode.
		/// </summary>
		private static GameComponent BuildBitmapTextBlockNode2(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineBitmapTextNode2(context.Game, context.ContentManager, TokenizerCollection.DefaultTokenizer[5], MarkUpCollection.DefaultMarkup[1]);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// TrueType counterpart of BuildBitmapTextBlockNode, with the same tokenizer and markup
		/// entries.
		/// </summary>
		private static GameComponent BuildTtfTextBlockNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineTtfTextNode(context.Game, context.ContentManager, TokenizerCollection.DefaultTokenizer[5], MarkUpCollection.DefaultMarkup[1]);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Version 2 TrueType class with the same tokenizer and markup entries.
		/// </summary>
		private static GameComponent BuildTtfTextBlockNode2(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new MultilineTtfTextNode2(context.Game, context.ContentManager, TokenizerCollection.DefaultTokenizer[5], MarkUpCollection.DefaultMarkup[1]);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Passes ComponentLifeMode.Game to the constructor, as BuildSoundNode does.
		/// </summary>
		private static GameComponent BuildStreamingNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new StreamingNode(context.Game, context.ContentManager, ComponentLifeMode.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Passes ComponentLifeMode.Game to the constructor; the sound id shares SoundPlayerNode's
		/// method map with the streaming id.
		/// </summary>
		private static GameComponent BuildSoundNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new SoundNode(context.Game, context.ContentManager, ComponentLifeMode.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Passes 0 as the second constructor argument and applies properties only; any children
		/// are not attached.
		/// </summary>
		private static GameComponent BuildSoundModelNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new SoundModelNode(context.Game, 0);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}
		
		/// <summary>
		/// Builds a bare AbstractNode with only its properties applied.
		/// </summary>
		private static GameComponent BuildAbstractNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var node = new AbstractNode(context.Game);
			var ret = CopyFields(context.ReflectInfos, resource, node);
			return ret;
		}

		/// <summary>
		/// Both Evtero.Layouts.Segments and Evtero.Layouts.Elements are imported, so an unqualified
		/// StrategyCollection would be an ambiguous reference; full qualification picks the
		/// segments collection. Entry 2 is passed as the strategy and entry 1 as the alternative.
		/// </summary>
		private static GameComponent BuildLinearLayoutGroupNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var strategy = Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[2];
			var strategyAlternative = Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[1];
			var node = new LinearLayoutGroupNode(context.Game, strategy, strategyAlternative, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Reads entry 0 of the elements StrategyCollection, which is fully qualified for the same
		/// ambiguity reason as in BuildLinearLayoutGroupNode.
		/// </summary>
		private static GameComponent BuildLayoutGroupNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var strategy = Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[0];
			var node = new LayoutGroupNode(context.Game, strategy, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// The DefaultCursorNode id builds a DefaultCursorView container.
		/// </summary>
		private static GameComponent BuildDefaultCursorNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new DefaultCursorView(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildRasterizerLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new RasterizerLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; the node class differs from the generic type whose map its id uses.
		/// </summary>
		private static GameComponent BuildSpriteLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new SpriteLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildTextLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TextLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildTextBlockLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new TextBlockLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildSetBoundsLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new SetBoundsLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildSetTouchAreaLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new SetTouchAreaLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Container builder; children come from the NodeArray.
		/// </summary>
		private static GameComponent BuildBoundsLayoutElementNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new BoundsLayoutElementNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; its id uses AbstractNode's property map.
		/// </summary>
		private static GameComponent BuildProjectionBoundsNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ProjectionBoundsNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}

		/// <summary>
		/// Container builder; its id has a dedicated ProjectionSizeNode map.
		/// </summary>
		private static GameComponent BuildProjectionSizeNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctor = (ContainerResource)resource;
			var node = new ProjectionSizeNode(context.Game, ctor.Children.Length);
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctor, node, array);
			return ret;
		}
		
		/// <summary>
		/// Builds the inner nine-patch bar with the default strategy and Direction.Right, then
		/// wraps it in the sprite renderer node. Copied properties and attached children go to the
		/// wrapper only; the inner bar receives nothing from the resource here.
		/// </summary>
		private static GameComponent BuildSpriteRendererNinePatchScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new NinePatchScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new SpriteRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Same wrapping as BuildSpriteRendererNinePatchScrollBarNode, with a sprite inner bar.
		/// </summary>
		private static GameComponent BuildSpriteRendererSpriteScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new SpriteScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new SpriteRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Same wrapping as BuildSpriteRendererNinePatchScrollBarNode, with a tile inner bar.
		/// </summary>
		private static GameComponent BuildSpriteRendererTileScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new TileScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new SpriteRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Nine-patch renderer wrapping a nine-patch inner bar; a plain resource only sets the
		/// wrapper's properties.
		/// </summary>
		private static GameComponent BuildNinePatchRendererNinePatchScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new NinePatchScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new NinePatchRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Nine-patch renderer wrapping a sprite inner bar.
		/// </summary>
		private static GameComponent BuildNinePatchRendererSpriteScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new SpriteScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new NinePatchRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Nine-patch renderer wrapping a tile inner bar.
		/// </summary>
		private static GameComponent BuildNinePatchRendererTileScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new TileScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new NinePatchRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Tile renderer wrapping a nine-patch inner bar; properties and children go to the
		/// wrapper.
		/// </summary>
		private static GameComponent BuildTileRendererNinePatchScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new NinePatchScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new TileRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Tile renderer wrapping a sprite inner bar.
		/// </summary>
		private static GameComponent BuildTileRendererSpriteScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new SpriteScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new TileRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		
		/// <summary>
		/// Tile renderer wrapping a tile inner bar.
		/// </summary>
		private static GameComponent BuildTileRendererTileScrollBarNode(NodeBuildContext context, NodeResource resource, NodeArray array)
		{
			var ctorWithChildren = resource as ContainerResource;
			var realBar = new TileScrollBarNode(context.Game, BarStrategyCollection.DefaultStrategyCollection[0], Evtero.Direction.Right, context.ContentManager);
			var node = new TileRendererScrollBarNode2(context.Game, realBar, context.ContentManager);
			if(ctorWithChildren == null)
			{
				return CopyFields(context.ReflectInfos, resource, node);
			}
			var ret = CopyFieldsWithChildren(context.ReflectInfos, ctorWithChildren, node, array);
			return ret;
		}
		#endregion

		/// <summary>
		/// Registers a function to the array, only accepts user functions (index greater or equal to NodeTypeResource.UserTypes)
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="func">Func.</param>
		protected void RegisterFunctions(int type, Func<NodeBuildContext, NodeResource, NodeArray, GameComponent> func, Evtero.Components.PropertyMap propertyMap, Evtero.Components.MethodMap methodMap)
		{
			// Ids below UserTypes are rejected, so registration cannot replace a built-in builder.
			if(type < NodeTypeResource.UserTypes)
			{
				throw new ArgumentException($"User id must by greater or equal than NodeTypeResource.UserTypes - {NodeTypeResource.UserTypes}");
			}

			// Shifts the user id down into the slots after the internal types. For example,
			// UserTypes + 2 becomes InternalTypeCount + 2. The shifted index must be below the
			// array length, so type minus UserTypes must be less than the customNodeCount given to
			// the constructor, or the next line throws IndexOutOfRangeException before anything is
			// stored.
			type -= NodeTypeResource.UserTypes - NodeTypeResource.InternalTypeCount;
			// Registering the same type again overwrites all three entries, so the last
			// registration wins. Null arguments are stored as given.
			BuildFunctions[type] = func;
			PropertyMaps[type] = propertyMap;
			MethodMaps[type] = methodMap;
		}

		/// <summary>
		/// Copies the fields.
		/// </summary>
		/// <returns>The fields.</returns>
		/// <param name="reflectInfos">Reflect infos.</param>
		/// <param name="nodeResource">Node resource.</param>
		/// <param name="node">Node.</param>
		public static GameComponent CopyFields(NodeReflectInfo[] reflectInfos, NodeResource nodeResource, GameComponent node)
		{
			// The reflection info is chosen by the resource's own NodeType.Type, not by the index
			// of the builder that called this method.
			var typeResource = nodeResource.NodeType;
			var reflectInfo = reflectInfos[typeResource.Type];

			var holders = reflectInfo.PropertyHolder;
			var propertiesIndices = nodeResource.PropertiesIndices;
			var propertiesValue = nodeResource.PropertiesValue;

			// PropertiesValue sets the loop bound and PropertiesIndices is read in step with it,
			// so it needs at least as many entries. For example, indices {4, 0} with values {a, b}
			// give a to holders[4] and b to holders[0]. Empty values leave the node unchanged.
			for(int i = 0; i < propertiesValue.Length; i++)
			{
				var holder = holders[propertiesIndices[i]];
				// not supported
				if(holder == null)
				{
					// A value whose holder slot is null is skipped rather than treated as an
					// error, so the remaining values are still applied.
					continue;
				}
				
				holder.SetObject(node, propertiesValue[i]);
			}
			// Returns the same instance it received, which lets builders return the result
			// directly as their GameComponent.
			return node;
		}

		/// <summary>
		/// Copies the fields using the resource with children to be used in container nodes.
		/// </summary>
		/// <returns>The fields with children.</returns>
		/// <param name="reflectInfos">Reflect infos.</param>
		/// <param name="nodeResource">Node resource.</param>
		/// <param name="node">Node.</param>
		/// <param name="array">Array.</param>
		public static GameComponent CopyFieldsWithChildren(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource, ContainerNode node, NodeArray array)
		{
			// Children stores backward offsets from array.CurrentIndex, not absolute positions, so
			// every child must already sit earlier in the NodeArray.
			var children = nodeResource.Children;
			for(int i = 0; i < children.Length; i++)
			{
				// With CurrentIndex 10 and children {3, 1}, Nodes[7] and then Nodes[9] are added,
				// in that order. An offset larger than CurrentIndex gives a negative index and
				// throws, and an entry that is not an AbstractNode fails the cast.
				node.AddChild((AbstractNode)array.Nodes[array.CurrentIndex - children[i]]);
			}
			// Properties are applied after every child is attached, so any property setter runs
			// with the children already in place.
			CopyFields(reflectInfos, nodeResource, node);
			return node;
		}

		/// <summary>
		/// Copies the fields.
		/// </summary>
		/// <returns>The fields.</returns>
		/// <param name="reflectInfos">Reflect infos.</param>
		/// <param name="nodeResource">Node resource.</param>
		/// <param name="node">Node.</param>
		/// <param name="array">Array.</param>
		public static GameComponent CopyBoneFields(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource, BoneNode node, NodeArray array)
		{
			// Same offset scheme and ordering as CopyFieldsWithChildren, but typed for BoneNode.
			var children = nodeResource.Children;

			for(int i = 0; i < children.Length; i++)
			{
				node.AddChild((AbstractNode)array.Nodes[array.CurrentIndex - children[i]]);
			}
			CopyFields(reflectInfos, nodeResource, node);
			return node;
		}

		/// <summary>
		/// Copies the fields.
		/// </summary>
		/// <returns>The fields.</returns>
		/// <param name="reflectInfos">Reflect infos.</param>
		/// <param name="nodeResource">Node resource.</param>
		/// <param name="node">Node.</param>
		/// <param name="array">Array.</param>
		public static GameComponent CopySkinnerFields(NodeReflectInfo[] reflectInfos, ContainerResource nodeResource, AbstractSkinnedMeshRendererNode node, NodeArray array)
		{
			var children = nodeResource.Children;

			// One slot per referenced child; a resource with no children yields an empty bone
			// model array rather than null.
			var models = new TransformModel[children.Length];

			for(int i = 0; i < children.Length; i++)
			{
				// Only the child's TransformModel is kept, in the same order as the offsets; the
				// child node itself is never added to the skinner.
				models[i] = ((AbstractNode)array.Nodes[array.CurrentIndex - children[i]]).TransformModel;
			}
			// Replaces the node's BoneModels with the new array in a single assignment.
			node.BoneModels = models;

			// Properties are applied after the bone models are set, matching the order used by the
			// container variants.
			CopyFields(reflectInfos, nodeResource, node);
			return node;
		}
		#endregion
	}
}
