/*
 * Describes a V3 scene as plain public data. SceneV3Resource gathers arrays of nodes, actions,
 * states, bindings and GPU state descriptions, most of them declared next to an int array whose
 * name ends in Indices. It also holds one PhysicsWorldResource for shapes, fixtures, bodies and
 * joints. NodeTypeResource tags a node with a numeric type id plus its property and method type
 * tables, and RawTypeToEffective folds user ids, which start at 1000, into the range right after
 * the built-in ones. The only logic is in constructors that preset some fields from
 * StaticSingleton; every other reference field stays null until assigned.
 */
using System;
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Physics;
using Evtero.Resource.Package;
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// Holds a physics world's description as flat arrays of struct data: shapes by kind, fixture
	/// and body definitions, one definition array per joint kind, and binding records. Every field
	/// is public and writable, so the object can be filled piece by piece after construction.
	/// </summary>
	public class PhysicsWorldResource
	{
		/// <summary>
		/// An array of int arrays, unlike the single UnsafeArray&lt;int&gt; fields below, and not
		/// preset by the constructor.
		/// </summary>
		public UnsafeArray<int>[] IntArrays;
		public UnsafeArray<Vector2D> Vectors;
		public string[] Strings;
		public UnsafeArray<int> WorldBindingIndices;
		public UnsafeArray<int> BodyBindingIndices;
		public UnsafeArray<int> JointBindingIndices;
		public UnsafeArray<PhysicsCircleShapeData> CircleShapeResources;
		public UnsafeArray<PhysicsEdgeShapeData> EdgeShapeResources;
		public UnsafeArray<PhysicsPolygonShapeData> PolygonShapeResources;
		public UnsafeArray<PhysicsChainShapeData> ChainShapeResources;
		public UnsafeArray<PhysicsFixtureDefData> FixtureDefResources;
		public UnsafeArray<PhysicsFixtureBindingData> FixtureBindingResources;
		public UnsafeArray<PhysicsBodyDefData> BodyDefResources;
		public UnsafeArray<PhysicsBodyBindingData> BodyBindingResources;
		public UnsafeArray<PhysicsJointBindingData> JointBindingResources;
		public UnsafeArray<PhysicsDistanceJointDefData> DistanceJointDefResources;
		public UnsafeArray<PhysicsFrictionJointDefData> FrictionJointDefResources;
		public UnsafeArray<PhysicsGearJointDefData> GearJointDefResources;
		public UnsafeArray<PhysicsMotorJointDefData> MotorJointDefResources;
		public UnsafeArray<PhysicsPrismaticJointDefData> PrismaticJointDefResources;
		public UnsafeArray<PhysicsPulleyJointDefData> PulleyJointDefResources;
		public UnsafeArray<PhysicsRevoluteJointDefData> RevoluteJointDefResources;
		public UnsafeArray<PhysicsRopeJointDefData> RopeJointDefResources;
		public UnsafeArray<PhysicsWeldJointDefData> WeldJointDefResources;
		public UnsafeArray<PhysicsWheelJointDefData> WheelJointDefResources;

		/// <summary>
		/// Presets only the three binding index arrays and the circle, edge, polygon, chain and
		/// fixture definition arrays, each from the StaticSingleton Instance member for its element
		/// type. IntArrays, Vectors, Strings, the fixture, body and joint binding arrays, the body
		/// definitions and every joint definition array keep their default null until assigned, so
		/// code that reads a partly filled world must check those for null.
		/// </summary>
		public PhysicsWorldResource()
		{
			WorldBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			BodyBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			JointBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			CircleShapeResources = StaticSingleton<UnsafeArray<PhysicsCircleShapeData>>.Instance;
			EdgeShapeResources = StaticSingleton<UnsafeArray<PhysicsEdgeShapeData>>.Instance;
			PolygonShapeResources = StaticSingleton<UnsafeArray<PhysicsPolygonShapeData>>.Instance;
			ChainShapeResources = StaticSingleton<UnsafeArray<PhysicsChainShapeData>>.Instance;
			FixtureDefResources = StaticSingleton<UnsafeArray<PhysicsFixtureDefData>>.Instance;
		}
	}

	/// <summary>
	/// Value type describing one node type. Because it is a struct, copying it copies the Type id
	/// and the two array references, so every copy shares the same PropertyTypes and MethodTypes
	/// arrays. Changing an element through one copy shows in all of them, while reassigning a field
	/// affects only that copy.
	/// </summary>
	public struct NodeTypeResource
	{
		/// <summary>
		/// Compared against the id constants below. A default-initialised value has Type 0, which
		/// equals AbstractNode, and null table arrays.
		/// </summary>
		public int Type;
		public PropertyTypeResource[] PropertyTypes;
		public MethodTypeResource[] MethodTypes;
		/// <summary>
		/// Built-in ids run from 0 to 119 with gaps: no constant uses 15, 39 or 40. A table indexed
		/// by id therefore has unused slots at those positions.
		/// </summary>
		public const int AbstractNode = 0;
		public const int SoundNode = 1;
		public const int StreamingNode = 2;
		public const int TexturedMeshNode = 3;
		public const int SkinnerNode = 4;
		public const int SpriteNode = 5;
		public const int TileNode = 6;
		public const int NinePatchNode = 7;
		public const int TextureRendererNode = 8;
		public const int VideoSpriteNode = 9;
		public const int BitmapTextNode = 10;
		public const int TtfTextNode = 11;
		public const int MultilineBitmapTextNode = 12;
		public const int MultilineTtfTextNode = 13;
		public const int ParticleNode = 14;
		public const int ContainerNode = 16;
		public const int ControlNode = 17;
		public const int ScreenAlignmentNode = 18;
		public const int CullingNode = 19;
		public const int SoundModelNode = 20;
		public const int AttitudeNode = 21;
		public const int ParallaxNode = 22;
		public const int RenderStatesNode = 23;
		public const int ColorCorrectionNode = 24;
		public const int MaskTextureNode = 25;
		public const int MaskTextureSheetNode = 26;
		public const int MaskVideoFrameNode = 27;
		public const int RenderTargetNode = 28;
		public const int BlurNode = 29;
		public const int GlowNode = 30;
		public const int WidgetNode = 31;
		public const int TextureNode = 32;
		public const int ButtonNode = 33;
		public const int CheckBox = 34;
		public const int TtfTextEdit = 35;
		public const int BitmapTextEdit = 36;
		public const int BoneNode = 37;
		public const int ProgressNode = 38;
		public const int LayeredBitmap2TextNode = 41;
		public const int LayeredBitmap3TextNode = 42;
		public const int MultiMaskTextureNode = 43;
		public const int LinearLayoutGroupNode = 44;
		public const int SpriteLayoutNode = 45;
		public const int TextLayoutNode = 46;
		public const int SetBoundsLayoutNode = 47;
		public const int BoundsLayoutNode = 48;
		public const int ProjectionBoundsNode = 49;
		public const int Blur2Node = 50;
		public const int Glow2Node = 51;
		public const int MeshNode = 52;
		public const int LayoutGroupNode = 53;
		public const int RasterizerNode = 54;
		public const int SpriteScrollBarNode = 55;
		public const int NinePatchScrollBarNode = 56;
		public const int TileScrollBarNode = 57;
		public const int VertexColorModelNode = 58;
		public const int TextBlockLayoutNode = 59;
		public const int LightMapNode = 60;
		public const int LightMapRendererNode = 61;
		public const int TexturedSkinnerNode = 62;
		public const int RasterizerLayoutNode = 63;
		public const int DefaultCursorNode = 64;
		public const int TextLineEditorNode = 65;
		public const int TextBlockEditorNode = 66;
		public const int BitmapTextBlockNode = 67;
		public const int TtfTextBlockNode = 68;
		public const int ParentAlignmentNode = 69;
		public const int SetTouchAreaLayoutNode = 70;
		public const int TtfTextNode2 = 71;
		public const int Abstract3DNode = 72;
		public const int Container3DNode = 73;
		public const int Sprite3DNode = 74;
		public const int BitmapText3DNode = 75;
		public const int Texture3DNode = 76;
		public const int RenderStatesControlNode = 77;
		public const int BitmapTextNode2 = 78;
		public const int TimeScaleNode = 79;
		public const int TtfTextBlockNode2 = 80;
		public const int PhysicsWorldNode = 81;
		public const int PhysicsBodyNode = 82;
		public const int QuadMeshNode = 83;
		public const int TexturedQuadMeshNode = 84;
		public const int ScrollAreaNode = 85;
		public const int TableNode = 86;
		public const int ProjectionSizeNode = 87;
		public const int DisplacementTextureSheetNode = 88;
		public const int EdgeMaskTextureNode = 89;
		public const int EmotionParticleNode = 90;
		public const int SdfNode = 91;
		public const int Ik3Node = 92;
		public const int Ik2Node = 93;
		public const int BlendTransformNode = 94;
		public const int TransformInheritanceNode = 95;
		public const int PodNode = 96;
		public const int ViewPortNode = 97;
		public const int ViewNode = 98;
		public const int RenderResourceNode = 99;
		public const int CameraNode = 100;
		public const int PointLightNode = 101;
		public const int DirectionLightNode = 102;
		public const int MultiLightModelNode = 103;
		public const int ScreenAlignmentNode2 = 104;
		public const int ReferenceModelNode = 105;
		public const int FlushNode = 106;
		public const int BitmapTextBlockNode2 = 107;
		public const int SpineNode3 = 108;
		public const int SpineNode4 = 109;
		public const int SpineNode4Bin = 110;
		public const int NinePatchRendererSpriteScrollBarNode = 111;
		public const int NinePatchRendererNinePatchScrollBarNode = 112;
		public const int NinePatchRendererTileScrollBarNode = 113;
		public const int TileRendererSpriteScrollBarNode = 114;
		public const int TileRendererNinePatchScrollBarNode = 115;
		public const int TileRendererTileScrollBarNode = 116;
		public const int SpriteRendererSpriteScrollBarNode = 117;
		public const int SpriteRendererNinePatchScrollBarNode = 118;
		public const int SpriteRendererTileScrollBarNode = 119;
		/// <summary>
		/// One past the highest built-in id (119). It works both as the length of a table indexed
		/// by built-in id and as the first effective id given to user types.
		/// </summary>
		public const int NodeTypesCount = 120;
		/// <summary>
		/// Raw ids at or above this value count as user-defined. RawTypeToEffective shifts them
		/// down so they start at NodeTypesCount.
		/// </summary>
		public const int UserTypes = 1000;

		// The same ids under the names the V3 node builder uses.
		public const int AbstractNodeType = AbstractNode;
		public const int SoundNodeType = SoundNode;
		public const int StreamingNodeType = StreamingNode;
		public const int TexturedMeshType = TexturedMeshNode;
		public const int SkinnerType = SkinnerNode;
		public const int SpriteNodeType = SpriteNode;
		public const int TileNodeType = TileNode;
		public const int NinePatchNodeType = NinePatchNode;
		public const int TextureRendererNodeType = TextureRendererNode;
		public const int VideoSpriteNodeType = VideoSpriteNode;
		public const int BitmapTextNodeType = BitmapTextNode;
		public const int TtfTextNodeType = TtfTextNode;
		public const int MultilineBitmapTextNodeType = MultilineBitmapTextNode;
		public const int MultilineTtfTextNodeType = MultilineTtfTextNode;
		public const int ParticleNodeType = ParticleNode;
		public const int ContainerNodeType = ContainerNode;
		public const int ControlNodeType = ControlNode;
		public const int ScreenAlignmentNodeType = ScreenAlignmentNode;
		/// <summary>
		/// The aliases cover only some ids. CullingNode (19), AttitudeNode (21) and ParallaxNode
		/// (22), for example, have none, so code written against the alias names cannot refer to
		/// them.
		/// </summary>
		public const int SoundModelNodeType = SoundModelNode;
		public const int RenderStateNodeType = RenderStatesNode;
		public const int ColorCorrectionNodeType = ColorCorrectionNode;
		public const int MaskTextureNodeType = MaskTextureNode;
		public const int RenderTargetNodeType = RenderTargetNode;
		public const int BlurNodeType = BlurNode;
		public const int GlowNodeType = GlowNode;
		public const int WidgetNodeType = WidgetNode;
		public const int ButtonNodeType = ButtonNode;
		public const int CheckBoxNodeType = CheckBox;
		public const int TtfTextEditNodeType = TtfTextEdit;
		public const int BitmapTextEditNodeType = BitmapTextEdit;
		public const int BoneType = BoneNode;
		public const int ProgressBarNodeType = ProgressNode;
		public const int MultiMaskTextureNodeType = MultiMaskTextureNode;
		public const int SpriteLayoutElementNode = SpriteLayoutNode;
		public const int TextLayoutElementNode = TextLayoutNode;
		public const int SetBoundsLayoutElementNode = SetBoundsLayoutNode;
		public const int BoundsLayoutElementNode = BoundsLayoutNode;
		/// <summary>
		/// These alias Blur2Node (50) and Glow2Node (51), not BlurNode (29) or GlowNode (30), even
		/// though BlurNodeType and GlowNodeType map to the latter.
		/// </summary>
		public const int BlurNode2 = Blur2Node;
		public const int GlowNode2 = Glow2Node;
		public const int MeshNodeType = MeshNode;
		public const int NinePatchScrollBar = NinePatchScrollBarNode;
		public const int TileScrollBar = TileScrollBarNode;
		public const int VertexColorModelNodeType = VertexColorModelNode;
		public const int TextBlockLayoutElementNode = TextBlockLayoutNode;
		public const int LightMapNodeType = LightMapNode;
		public const int LightMapRendererNodeType = LightMapRendererNode;
		public const int TexturedSkinnerType = TexturedSkinnerNode;
		public const int RasterizerLayoutElementNode = RasterizerLayoutNode;
		public const int SimpleLineEditorNode = TextLineEditorNode;
		public const int SimpleBlockEditorNode = TextBlockEditorNode;
		public const int BitmapTextBlockNodeType = BitmapTextBlockNode;
		public const int TtfTextBlockNodeType = TtfTextBlockNode;
		public const int ParentAlignment = ParentAlignmentNode;
		public const int SetTouchAreaLayoutElementNode = SetTouchAreaLayoutNode;
		/// <summary>
		/// Equals BitmapText3DNode (75), not BitmapTextNode2 (78).
		/// </summary>
		public const int BitmapTextNode3 = BitmapText3DNode;
		public const int TimeScaleModelNodeType = TimeScaleNode;
		public const int QuadMehsNode = QuadMeshNode;
		public const int ProjectionSizeNodeType = ProjectionSizeNode;
		/// <summary>
		/// Equals EmotionParticleNode (90), which differs from ParticleNode and ParticleNodeType
		/// (14).
		/// </summary>
		public const int ParticleNode2D = EmotionParticleNode;
		public const int InverseKinematic3Node = Ik3Node;
		public const int InverseKinematic2Node = Ik2Node;
		/// <summary>
		/// Equals ScreenAlignmentNode2 (104), while ScreenAlignmentNodeType equals
		/// ScreenAlignmentNode (18). The two similar names lead to different ids.
		/// </summary>
		public const int ScreenAlignment = ScreenAlignmentNode2;
		public const int NinePatchRendererSpriteScroll = NinePatchRendererSpriteScrollBarNode;
		public const int NinePatchRendererNinePatchScroll = NinePatchRendererNinePatchScrollBarNode;
		public const int NinePatchRendererTileScroll = NinePatchRendererTileScrollBarNode;
		public const int TileRendererSpriteScroll = TileRendererSpriteScrollBarNode;
		public const int TileRendererNinePatchScroll = TileRendererNinePatchScrollBarNode;
		public const int TileRendererTileScroll = TileRendererTileScrollBarNode;
		public const int SpriteRendererSpriteScroll = SpriteRendererSpriteScrollBarNode;
		public const int SpriteRendererNinePatchScroll = SpriteRendererNinePatchScrollBarNode;
		public const int SpriteRendererTileScroll = SpriteRendererTileScrollBarNode;
		/// <summary>
		/// Repeats NodeTypesCount, 120, under the builder's name.
		/// </summary>
		public const int InternalTypeCount = NodeTypesCount;

		/// <summary>
		/// Maps a stored type id to a compact index. Values below 1000 are returned unchanged,
		/// negative ones included. A value of 1000 or more loses 1000 and gains 120, which places
		/// user types right after the built-in range. For example, 5 stays 5, 1000 becomes 120 and
		/// 1007 becomes 127.
		/// </summary>
		public static int RawTypeToEffective(int rawType)
		{
			if (rawType < UserTypes)
				return rawType;

			// The subtraction runs before the addition, so for any input of 1000 or more the
			// result is at most int.MaxValue minus 880 and cannot overflow.
			return rawType - UserTypes + NodeTypesCount;
		}
	}

	/// <summary>
	/// Describes one node instance: its type record, held by value, plus PropertiesIndices and
	/// PropertiesValue for its properties. PropertiesValue stores boxed objects, so callers must
	/// cast each entry to the type they expect.
	/// </summary>
	public class NodeResource
	{
		public NodeTypeResource NodeType;
		public UnsafeArray<int> PropertiesIndices;
		public object[] PropertiesValue;
	}

	/// <summary>
	/// Adds Children as ints, so a container refers to child nodes by number rather than holding
	/// NodeResource objects. Children stays null until assigned.
	/// </summary>
	public class ContainerResource : NodeResource
	{
		public UnsafeArray<int> Children;
	}

	/// <summary>
	/// Top-level scene record. Apart from NodeTypes, Strings, PhysicsWorldResource and
	/// MaterialDescriptions, each data field directly follows an int array whose name ends in
	/// Indices and shares most of its stem, for example ActionIndices before Actions. Data fields
	/// come in two forms: arrays of reference types such as NodeResource[], and UnsafeArray of
	/// struct data such as ActionConnectionData.
	/// </summary>
	public class SceneV3Resource
	{
		public NodeTypeResource[] NodeTypes;
		public string[] Strings;
		public UnsafeArray<int> NodesIndices;
		/// <summary>
		/// Typed as NodeResource, so an entry may be a ContainerResource carrying Children. Telling
		/// them apart needs a type test or the entry's NodeType.
		/// </summary>
		public NodeResource[] Nodes;
		public UnsafeArray<int> OutputsIndices;
		public TextureOutputResource[] Outputs;
		public UnsafeArray<int> ActionIndices;
		/// <summary>
		/// Typed as the ActionResource base, so entries may be subclass instances. Their kind is
		/// recorded in ActionType or found by a type test.
		/// </summary>
		public ActionResource[] Actions;
		public UnsafeArray<int> ConnectionIndices;
		public UnsafeArray<ActionConnectionData> Connections;
		public UnsafeArray<int> StatesIndices;
		public StateResource[] States;
		public UnsafeArray<int> RulesIndices;
		public RuleResource[] Rules;
		public UnsafeArray<int> StateBindingsIndices;
		public UnsafeArray<StateBindingData> StateBindings;
		public UnsafeArray<int> OnEnterConnectionIndices;
		public UnsafeArray<OnEnterConnectionData> OnEnterConnections;
		/// <summary>
		/// Uses the same OnEnterConnectionData element type as OnEnterConnections, so only the
		/// field tells entering from enter connections apart. Note that the constructor presets
		/// OnEnteringConnectionIndices but not OnEnterConnectionIndices.
		/// </summary>
		public UnsafeArray<int> OnEnteringConnectionIndices;
		public UnsafeArray<OnEnterConnectionData> OnEnteringConnections;
		public UnsafeArray<int> OnTransitionConnectionIndices;
		public UnsafeArray<OnTransitionConnectionData> OnTransitionConnections;
		public UnsafeArray<int> ActionBindingIndices;
		public UnsafeArray<ActionBindingData> ActionBindings;
		public UnsafeArray<int> TransitionIndices;
		public UnsafeArray<TransitionData> Transitions;
		public UnsafeArray<int> NodeSignalTranslatorIndices;
		public SignalEventTranslatorResource[] NodeSignalTranslators;
		public UnsafeArray<int> StateSignalTranslatorIndices;
		public SignalEventTranslatorResource[] StateSignalTranslators;
		public UnsafeArray<int> BlendIndices;
		public BlendDescription[] BlendDescriptions;
		public UnsafeArray<int> BlendBindingIndices;
		/// <summary>
		/// Five binding arrays (blend, sampler, rasterizer, stencil and projection) share the
		/// GpuStateBindingData element type. An entry alone does not say which state kind it binds;
		/// the field it sits in does.
		/// </summary>
		public UnsafeArray<GpuStateBindingData> BlendStateBindingResources;
		public UnsafeArray<int> EffectIndices;
		public EffectResource[] EffectResources;
		public UnsafeArray<int> ParentModelBindingIndices;
		public UnsafeArray<ParentModelBindingData> ParentModelBindingResources;
		public UnsafeArray<int> SamplerIndices;
		public SamplerDescription[] SamplerDescriptions;
		public UnsafeArray<int> SamplerBindingIndices;
		public UnsafeArray<GpuStateBindingData> SamplerStateBindingResources;
		public UnsafeArray<int> RasterizerIndices;
		public RasterizerContextDescription[] RasterizerContextDescriptions;
		public UnsafeArray<int> RasterizerBindingIndices;
		public UnsafeArray<GpuStateBindingData> RasterizerStateBindingResources;
		public UnsafeArray<int> StencilIndices;
		public DepthStencilDescription[] StencilDescriptions;
		public UnsafeArray<int> StencilBindingIndices;
		public UnsafeArray<GpuStateBindingData> StencilStateBindingResources;
		public UnsafeArray<int> ProjectionIndices;
		public ProjectionDescription[] ProjectionDescriptions;
		public UnsafeArray<int> ProjectionBindingIndices;
		public UnsafeArray<GpuStateBindingData> ProjectionStateBindingResources;
		public UnsafeArray<int> LightMapNodeBindingIndices;
		public UnsafeArray<LightMapNodeBindingData> LightMapNodeBindingResources;
		public UnsafeArray<int> LayoutElementBindingIndices;
		public UnsafeArray<LayoutElementBindingData> LayoutElementBindingResources;
		public UnsafeArray<int> LayoutContentBindingIndices;
		public UnsafeArray<LayoutContentBindingData> LayoutContentBindingResources;
		public UnsafeArray<int> TextEditorBindingIndices;
		public UnsafeArray<TextEditorBindingData> TextEditorBindingResources;
		public UnsafeArray<int> ImageHitTesterIndices;
		public UnsafeArray<ImageHitTesterData> ImageHitTesterResources;
		public UnsafeArray<int> ImageHitTesterBindingIndices;
		public UnsafeArray<HitTesterBindingData> ImageHitTesterBindingResources;
		/// <summary>
		/// A single world record rather than an array, and left null by the constructor.
		/// </summary>
		public PhysicsWorldResource PhysicsWorldResource;
		public UnsafeArray<int> ScrollBarBindingIndices;
		public UnsafeArray<ScrollBarBindingData> ScrollBarBindingResources;
		public UnsafeArray<int> ScrollContentBindingIndices;
		public UnsafeArray<ScrollContentBindingData> ScrollContentBindingResources;
		public UnsafeArray<int> Ik3BindingIndices;
		public UnsafeArray<InverseKinematic3BindingData> Ik3BindingResources;
		public UnsafeArray<int> Ik2BindingIndices;
		public UnsafeArray<InverseKinematic2BindingData> Ik2BindingResources;
		public UnsafeArray<int> BlendTransformBindingIndices;
		public UnsafeArray<BlendTransformBindingData> BlendTransformBindingResources;
		public UnsafeArray<int> BoneBindingIndices;
		public BoneBindingResource[] BoneBindingResources;
		public UnsafeArray<int> RenderPassBindingIndices;
		public RenderPassBindingResource[] RenderPassBindingResources;
		/// <summary>
		/// Has no companion Indices array and starts null.
		/// </summary>
		public MaterialDescription[] MaterialDescriptions;
		public UnsafeArray<int> CameraNodeBindingIndices;
		public UnsafeArray<CameraNodeBindingData> CameraNodeBindingResources;
		public UnsafeArray<int> ViewNodeBindingIndices;
		public UnsafeArray<ViewNodeBindingData> ViewNodeBindingResources;
		public UnsafeArray<int> PointLightNodeBindingIndices;
		public UnsafeArray<PointLightNodeBindingData> PointLightNodeBindingResources;
		public UnsafeArray<int> DirectionLightNodeBindingIndices;
		public UnsafeArray<DirectionLightNodeBindingData> DirectionLightNodeBindingResources;
		public UnsafeArray<int> BlendPositionBindingIndices;
		public UnsafeArray<BlendPositionBindingData> BlendPositionBindingResources;
		public UnsafeArray<int> MagneticPointBindingIndices;
		public UnsafeArray<MagneticPointBindingData> MagneticPointBindingResources;
		public UnsafeArray<int> SpineActionBindingIndices;
		public UnsafeArray<SpineActionBindingData> SpineActionBindingResources;

		/// <summary>
		/// Presets 29 of the Indices fields, each from
		/// StaticSingleton&lt;UnsafeArray&lt;int&gt;&gt;.Instance. NodesIndices, OutputsIndices,
		/// ActionIndices, ConnectionIndices, StatesIndices, RulesIndices, StateBindingsIndices,
		/// OnEnterConnectionIndices, OnTransitionConnectionIndices, ActionBindingIndices,
		/// TransitionIndices, both signal translator index arrays, BlendIndices,
		/// BlendBindingIndices, EffectIndices and ParentModelBindingIndices keep their default
		/// null, and so does every data array. Code reading a scene must therefore null-check those
		/// or make sure they were assigned.
		/// </summary>
		public SceneV3Resource()
		{
			SamplerIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			SamplerBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			RasterizerIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			RasterizerBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			StencilIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			StencilBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ProjectionIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ProjectionBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			LayoutElementBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			LayoutContentBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			LightMapNodeBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			OnEnteringConnectionIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			TextEditorBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ImageHitTesterIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ImageHitTesterBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ScrollBarBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ScrollContentBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			Ik3BindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			Ik2BindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			BlendTransformBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			BoneBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			RenderPassBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			CameraNodeBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			ViewNodeBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			PointLightNodeBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			DirectionLightNodeBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			BlendPositionBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			MagneticPointBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
			SpineActionBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
		}
	}
}
