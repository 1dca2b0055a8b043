/*
 * Reads scenes from the package in two steps. On the first scene read, BuildSceneTables converts
 * the package-wide sections under a lock and keeps the results in the fields. These sections
 * include node types, nodes, actions, rules, states and GPU state descriptions. Later reads reuse
 * the stored tables. ReadSceneV3 pairs each table, or each raw section, with the scene's own list
 * of entry indices, taken from its SceneData2 record. It then adds a physics bundle from
 * ReadPhysicsWorld. ReadSceneV2 builds the V3 form and copies a subset of it. Values throughout
 * are decoded by DecodeValue, which recurses for object arrays.
 */
using System;
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Resource.Scene.V3;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    /// <summary>
    /// The version 3 scenes of a package. The node types, nodes, actions, rules, states and GPU
    /// state descriptions are package-wide tables, built once on the first scene read; a scene
    /// record names, per table, the int array of the entries it uses (SceneData2's slots). Nodes,
    /// actions and rules are numbered across their sections in the order the sections come in the
    /// file. A value is a type id (PropertyTypeResource) with an index into that type's section:
    /// ints for bool, int, float (its bits) and colour (ARGB), strings, vectors, sizes,
    /// rectangles, ColorF; an object array is an int array of (type, index) pairs.
    /// </summary>
    public unsafe partial class BinaryPackage
    {
        /// <summary>
        /// Guards the one-time build so that two first reads on different threads do not both fill
        /// the tables; the second waits and then sees the flag.
        /// </summary>
        private readonly object _sceneTablesLock = new object();
        /// <summary>
        /// Set only after every table is built. If a conversion throws, it stays false and the next
        /// scene read starts the build over.
        /// </summary>
        private bool _sceneTablesBuilt;
        /// <summary>
        /// Indexed by record position in the node type section. Nodes point into it through
        /// NodeTypeIndex, and FillNode reads each property's value type from here.
        /// </summary>
        private NodeTypeResource[] _nodeTypes;
        /// <summary>
        /// Numbered across the node sections in NodeSectionsOrder; container nodes share this
        /// numbering with plain nodes.
        /// </summary>
        private NodeResource[] _nodes;
        /// <summary>
        /// Numbered across the action sections in ActionSectionsOrder, whatever each action's kind.
        /// </summary>
        private ActionResource[] _actions;
        /// <summary>
        /// Numbered across the rule sections in RuleSectionsOrder.
        /// </summary>
        private RuleResource[] _rules;
        private StateResource[] _states;
        /// <summary>
        /// One entry per record of the texture outputs section.
        /// </summary>
        private TextureOutputResource[] _outputs;
        /// <summary>
        /// Node and state translators come from two sections but share the ToTranslator conversion.
        /// </summary>
        private SignalEventTranslatorResource[] _nodeTranslators;
        private SignalEventTranslatorResource[] _stateTranslators;
        /// <summary>
        /// Built before _materials, whose records index into this array and into _samplers.
        /// </summary>
        private BlendDescription[] _blends;
        private SamplerDescription[] _samplers;
        private RasterizerContextDescription[] _rasterizers;
        private DepthStencilDescription[] _stencils;
        private ProjectionDescription[] _projections;
        private EffectResource[] _effects;
        private BoneBindingResource[] _boneBindings;
        private RenderPassBindingResource[] _renderPassBindings;
        /// <summary>
        /// Unlike the other tables, no per-scene index list is paired with it in ReadSceneV3; each
        /// scene gets the whole array.
        /// </summary>
        private MaterialDescription[] _materials;
        /// <summary>
        /// Every int array of the package, by array index. The physics reader uses it to resolve
        /// its own indices.
        /// </summary>
        private UnsafeArray<int>[] _intArrays;

        /// <summary>
        /// BuildSceneTables must come first, because the initializer below reads the table fields,
        /// which are null until the build has run.
        /// </summary>
        private SceneV3Resource ReadSceneV3(int index)
        {
            BuildSceneTables();
            var data = Section<SceneData2>(SectionFetcher.SceneV31Section)[index];
            // Holds one int array index per slot, and the SceneData2 constants name the slots. For
            // example, a scene's node list is the array named by lists[SceneData2.NodeIndices].
            var lists = GetIntArray(data.IndicesArrayIndex);
            // A slot at or past the end of lists falls back to the shared StaticSingleton instance
            // instead of failing, so a record with fewer slots still loads. With five entries,
            // slot 3 reads GetIntArray(lists[3]) and slot 7 reads the shared instance.
            UnsafeArray<int> List(uint slot) => slot < lists.Length ? GetIntArray((uint)lists[(int)slot]) : StaticSingleton<UnsafeArray<int>>.Instance;

            // The tables are handed over by reference, so every scene read shares the same arrays.
            // Each Section entry is a whole section, and its paired index list picks out this
            // scene's entries.
            var scene = new SceneV3Resource
            {
                NodeTypes = _nodeTypes,
                Strings = _strings,
                Nodes = _nodes,
                NodesIndices = List(SceneData2.NodeIndices),
                Outputs = _outputs,
                OutputsIndices = List(SceneData2.OutputsIndicies),
                Actions = _actions,
                ActionIndices = List(SceneData2.ActionIndicies),
                Connections = Section<ActionConnectionData>(SectionFetcher.ActionConnectionsSection),
                ConnectionIndices = List(SceneData2.ConnectionIndicies),
                States = _states,
                StatesIndices = List(SceneData2.StatesIndices),
                Rules = _rules,
                RulesIndices = List(SceneData2.RulesIndices),
                StateBindings = Section<StateBindingData>(SectionFetcher.StateBindingSection),
                StateBindingsIndices = List(SceneData2.StatesBindingIndices),
                OnEnterConnections = Section<OnEnterConnectionData>(SectionFetcher.OnEnterConnectionSection),
                OnEnterConnectionIndices = List(SceneData2.OnEnterConnectionIndices),
                OnEnteringConnections = Section<OnEnterConnectionData>(SectionFetcher.OnEnteringConnectionSection),
                OnEnteringConnectionIndices = List(SceneData2.OnEnteringConnectionIndices),
                OnTransitionConnections = Section<OnTransitionConnectionData>(SectionFetcher.OnTransitionConnectionSection),
                OnTransitionConnectionIndices = List(SceneData2.OnTransitionConnectionIndices),
                ActionBindings = Section<ActionBindingData>(SectionFetcher.ActionBindingSection),
                ActionBindingIndices = List(SceneData2.ActionBindingIndices),
                Transitions = Section<TransitionData>(SectionFetcher.TransitionSection),
                TransitionIndices = List(SceneData2.TransitionsIndices),
                NodeSignalTranslators = _nodeTranslators,
                NodeSignalTranslatorIndices = List(SceneData2.NodeSignalTranslatorIndices),
                StateSignalTranslators = _stateTranslators,
                StateSignalTranslatorIndices = List(SceneData2.StateSignalTranslatorIndices),
                BlendDescriptions = _blends,
                BlendIndices = List(SceneData2.BlendIndices),
                BlendStateBindingResources = Section<GpuStateBindingData>(SectionFetcher.BlendStateBindingSection),
                BlendBindingIndices = List(SceneData2.BlendStateBindingIndices),
                EffectResources = _effects,
                EffectIndices = List(SceneData2.EffectIndices),
                ParentModelBindingResources = Section<ParentModelBindingData>(SectionFetcher.ParentModelBindingSection),
                ParentModelBindingIndices = List(SceneData2.ParentModelBindingIndices),
                SamplerDescriptions = _samplers,
                SamplerIndices = List(SceneData2.SamplerIndices),
                SamplerStateBindingResources = Section<GpuStateBindingData>(SectionFetcher.SamplerStateBindingSection),
                SamplerBindingIndices = List(SceneData2.SamplerStateBindingIndices),
                RasterizerContextDescriptions = _rasterizers,
                RasterizerIndices = List(SceneData2.RasterizerIndices),
                RasterizerStateBindingResources = Section<GpuStateBindingData>(SectionFetcher.RasterizerStateBindingSection),
                RasterizerBindingIndices = List(SceneData2.RasterizerStateBindingIndices),
                StencilDescriptions = _stencils,
                StencilIndices = List(SceneData2.StencilIndices),
                StencilStateBindingResources = Section<GpuStateBindingData>(SectionFetcher.StencilStateBindingSection),
                StencilBindingIndices = List(SceneData2.StencilStateBindingIndices),
                ProjectionDescriptions = _projections,
                ProjectionIndices = List(SceneData2.ProjectionIndices),
                ProjectionStateBindingResources = Section<GpuStateBindingData>(SectionFetcher.ProjectionStateBindingSection),
                ProjectionBindingIndices = List(SceneData2.ProjectionStateBindingIndices),
                LightMapNodeBindingResources = Section<LightMapNodeBindingData>(SectionFetcher.LightMapNodeBindingSection),
                LightMapNodeBindingIndices = List(SceneData2.LightMapNodeBindingIndices),
                LayoutElementBindingResources = Section<LayoutElementBindingData>(SectionFetcher.LayoutElementBindingSection),
                LayoutElementBindingIndices = List(SceneData2.LayoutElementBindingIndices),
                LayoutContentBindingResources = Section<LayoutContentBindingData>(SectionFetcher.LayoutContentBindingSection),
                LayoutContentBindingIndices = List(SceneData2.LayoutContentBindingIndices),
                TextEditorBindingResources = Section<TextEditorBindingData>(SectionFetcher.TextEditorBindingSection),
                TextEditorBindingIndices = List(SceneData2.TextEditorBindingIndices),
                ImageHitTesterResources = Section<ImageHitTesterData>(SectionFetcher.ImageHitTesterSection),
                ImageHitTesterIndices = List(SceneData2.ImageHitTesterIndices),
                ImageHitTesterBindingResources = Section<HitTesterBindingData>(SectionFetcher.ImageHitTesterBindingSection),
                ImageHitTesterBindingIndices = List(SceneData2.ImageHitTesterBindingIndices),
                ScrollBarBindingResources = Section<ScrollBarBindingData>(SectionFetcher.ScrollBarBindingSection),
                ScrollBarBindingIndices = List(SceneData2.ScrollBarBindingIndices),
                ScrollContentBindingResources = Section<ScrollContentBindingData>(SectionFetcher.ScrollContentBindingSection),
                ScrollContentBindingIndices = List(SceneData2.ScrollContentBindingIndices),
                Ik3BindingResources = Section<InverseKinematic3BindingData>(SectionFetcher.Ik3BindingSection),
                Ik3BindingIndices = List(SceneData2.Ik3BindingIndices),
                Ik2BindingResources = Section<InverseKinematic2BindingData>(SectionFetcher.Ik2BindingSection),
                Ik2BindingIndices = List(SceneData2.Ik2BindingIndices),
                BlendTransformBindingResources = Section<BlendTransformBindingData>(SectionFetcher.BlendTransformBindingSection),
                BlendTransformBindingIndices = List(SceneData2.BlendTransformBindingIndices),
                BoneBindingResources = _boneBindings,
                BoneBindingIndices = List(SceneData2.BoneBindingIndices),
                RenderPassBindingResources = _renderPassBindings,
                RenderPassBindingIndices = List(SceneData2.RenderPassBindingIndices),
                MaterialDescriptions = _materials,
                CameraNodeBindingResources = Section<CameraNodeBindingData>(SectionFetcher.CameraNodeBindingSection),
                CameraNodeBindingIndices = List(SceneData2.CameraNodeBindingIndices),
                ViewNodeBindingResources = Section<ViewNodeBindingData>(SectionFetcher.ViewNodeBindingSection),
                ViewNodeBindingIndices = List(SceneData2.ViewNodeBindingIndices),
                PointLightNodeBindingResources = Section<PointLightNodeBindingData>(SectionFetcher.PointLightNodeBindingSection),
                PointLightNodeBindingIndices = List(SceneData2.PointLightBindingIndices),
                DirectionLightNodeBindingResources = Section<DirectionLightNodeBindingData>(SectionFetcher.DirectionLightBindingSection),
                DirectionLightNodeBindingIndices = List(SceneData2.DirectionLightBindingIndices),
                BlendPositionBindingResources = Section<BlendPositionBindingData>(SectionFetcher.BlendPositionBindingSection),
                BlendPositionBindingIndices = List(SceneData2.BlendPositionBindingIndices),
                MagneticPointBindingResources = Section<MagneticPointBindingData>(SectionFetcher.MagneticPointBindingSection),
                MagneticPointBindingIndices = List(SceneData2.MagneticPointBindingIndices),
                SpineActionBindingResources = Section<SpineActionBindingData>(SectionFetcher.SpineActionBindingSection),
                SpineActionBindingIndices = List(SceneData2.SpineActionBindingIndices),
            };
            // Physics uses three slot lists of its own and is attached after the initializer.
            scene.PhysicsWorldResource = ReadPhysicsWorld(List(SceneData2.PhysicsWorldBindingIndices),
                List(SceneData2.PhysicsBodyBindingIndices), List(SceneData2.PhysicsJointBindingIndices));
            return scene;
        }

        /// <summary>
        /// The same scene record for the V2 scene builder, which takes the tables it knows.
        /// </summary>
        private SceneV2Resource ReadSceneV2(int index)
        {
            // A full V3 read is done, physics included. Only the tables the V2 builder takes are
            // copied; the rest are dropped.
            var v3 = ReadSceneV3(index);
            return new SceneV2Resource
            {
                NodeTypes = v3.NodeTypes,
                Strings = v3.Strings,
                NodesIndices = v3.NodesIndices,
                Nodes = v3.Nodes,
                OutputsIndices = v3.OutputsIndices,
                Outputs = v3.Outputs,
                ActionIndices = v3.ActionIndices,
                Actions = v3.Actions,
                ConnectionIndices = v3.ConnectionIndices,
                Connections = v3.Connections,
                StatesIndices = v3.StatesIndices,
                States = v3.States,
                RulesIndices = v3.RulesIndices,
                Rules = v3.Rules,
                StateBindingsIndices = v3.StateBindingsIndices,
                StateBindings = v3.StateBindings,
                OnEnterConnectionIndices = v3.OnEnterConnectionIndices,
                OnEnterConnections = v3.OnEnterConnections,
                OnTransitionConnectionIndices = v3.OnTransitionConnectionIndices,
                OnTransitionConnections = v3.OnTransitionConnections,
                ActionBindingIndices = v3.ActionBindingIndices,
                ActionBindings = v3.ActionBindings,
                TransitionIndices = v3.TransitionIndices,
                Transitions = v3.Transitions,
                NodeSignalTranslatorIndices = v3.NodeSignalTranslatorIndices,
                NodeSignalTranslators = v3.NodeSignalTranslators,
                StateSignalTranslatorIndices = v3.StateSignalTranslatorIndices,
                StateSignalTranslators = v3.StateSignalTranslators,
                BlendIndices = v3.BlendIndices,
                BlendDescriptions = v3.BlendDescriptions,
                BlendBindingIndices = v3.BlendBindingIndices,
                BlendStateBindingResources = v3.BlendStateBindingResources,
                EffectIndices = v3.EffectIndices,
                EffectResources = v3.EffectResources,
                ParentModelBindingIndices = v3.ParentModelBindingIndices,
                ParentModelBindingResources = v3.ParentModelBindingResources,
                SamplerIndices = v3.SamplerIndices,
                SamplerDescriptions = v3.SamplerDescriptions,
                SamplerBindingIndices = v3.SamplerBindingIndices,
                SamplerStateBindingResources = v3.SamplerStateBindingResources,
                RasterizerIndices = v3.RasterizerIndices,
                RasterizerContextDescriptions = v3.RasterizerContextDescriptions,
                RasterizerBindingIndices = v3.RasterizerBindingIndices,
                RasterizerStateBindingResources = v3.RasterizerStateBindingResources,
                StencilIndices = v3.StencilIndices,
                DepthStencilDescriptions = v3.StencilDescriptions,
                StencilBindingIndices = v3.StencilBindingIndices,
                StencilStateBindingResources = v3.StencilStateBindingResources,
                ProjectionIndices = v3.ProjectionIndices,
                ProjectionDescriptions = v3.ProjectionDescriptions,
                ProjectionBindingIndices = v3.ProjectionBindingIndices,
                ProjectionStateBindingResources = v3.ProjectionStateBindingResources,
                LayoutElementBindingIndices = v3.LayoutElementBindingIndices,
                LayoutElementBindingResources = v3.LayoutElementBindingResources,
                LayoutContentBindingIndices = v3.LayoutContentBindingIndices,
                LayoutContentBindingResources = v3.LayoutContentBindingResources,
                TextEditorBindingIndices = v3.TextEditorBindingIndices,
                TextEditorBindingResources = v3.TextEditorBindingResources,
            };
        }

        /// <summary>
        /// Hands the physics consumer whole sections, plus the int arrays, vectors and strings it
        /// needs to resolve them; nothing is resolved here. _intArrays is filled by
        /// BuildSceneTables, so this call relies on ReadSceneV3 having run it first.
        /// </summary>
        private PhysicsWorldResource ReadPhysicsWorld(UnsafeArray<int> worlds, UnsafeArray<int> bodies, UnsafeArray<int> joints)
        {
            return new PhysicsWorldResource
            {
                IntArrays = _intArrays,
                Vectors = Section<Vector2D>(SectionFetcher.Vector2DSection),
                Strings = _strings,
                WorldBindingIndices = worlds,
                BodyBindingIndices = bodies,
                JointBindingIndices = joints,
                CircleShapeResources = Section<PhysicsCircleShapeData>(SectionFetcher.PhysicsCircleShapeSection),
                EdgeShapeResources = Section<PhysicsEdgeShapeData>(SectionFetcher.PhysicsEdgeShapeSection),
                PolygonShapeResources = Section<PhysicsPolygonShapeData>(SectionFetcher.PhysicsPolygonShapeSection),
                ChainShapeResources = Section<PhysicsChainShapeData>(SectionFetcher.PhysicsChainShapeSection),
                FixtureDefResources = Section<PhysicsFixtureDefData>(SectionFetcher.PhysicsFixtureDefSection),
                FixtureBindingResources = Section<PhysicsFixtureBindingData>(SectionFetcher.PhysicsFixtureBindingSection),
                BodyDefResources = Section<PhysicsBodyDefData>(SectionFetcher.PhysicsBodyDefSection),
                BodyBindingResources = Section<PhysicsBodyBindingData>(SectionFetcher.PhysicsBodyBindingSection),
                JointBindingResources = Section<PhysicsJointBindingData>(SectionFetcher.PhysicsJointBindingSection),
                DistanceJointDefResources = Section<PhysicsDistanceJointDefData>(SectionFetcher.PhysicsDistanceJointDefSection),
                FrictionJointDefResources = Section<PhysicsFrictionJointDefData>(SectionFetcher.PhysicsFrictionJointDefSection),
                GearJointDefResources = Section<PhysicsGearJointDefData>(SectionFetcher.PhysicsGearJointDefSection),
                MotorJointDefResources = Section<PhysicsMotorJointDefData>(SectionFetcher.PhysicsMotorJointDefSection),
                PrismaticJointDefResources = Section<PhysicsPrismaticJointDefData>(SectionFetcher.PhysicsPrismaticJointDefSection),
                PulleyJointDefResources = Section<PhysicsPulleyJointDefData>(SectionFetcher.PhysicsPulleyJointDefSection),
                RevoluteJointDefResources = Section<PhysicsRevoluteJointDefData>(SectionFetcher.PhysicsRevoluteJointDefSection),
                RopeJointDefResources = Section<PhysicsRopeJointDefData>(SectionFetcher.PhysicsRopeJointDefSection),
                WeldJointDefResources = Section<PhysicsWeldJointDefData>(SectionFetcher.PhysicsWeldJointDefSection),
                WheelJointDefResources = Section<PhysicsWheelJointDefData>(SectionFetcher.PhysicsWheelJointDefSection),
            };
        }

        private void BuildSceneTables()
        {
            lock (_sceneTablesLock)
            {
                // The check is inside the lock, so a caller that waited while another thread built
                // the tables returns here without rebuilding.
                if (_sceneTablesBuilt)
                    return;

                // Position i of _intArrays is int array i, one per ArrayData record, each read
                // through GetIntArray.
                var arrays = Section<ArrayData>(SectionFetcher.IntArraySection);
                _intArrays = new UnsafeArray<int>[arrays.Length];
                for (int i = 0; i < _intArrays.Length; i++)
                    _intArrays[i] = GetIntArray((uint)i);

                // Order matters from here: nodes read _nodeTypes, and materials read _blends and
                // _samplers, so those tables are built earlier.
                _nodeTypes = Map<NodeTypeData, NodeTypeResource>(SectionFetcher.NodeTypeSection, ToNodeType);
                _nodes = ReadNodes();
                _actions = ReadActions();
                _rules = ReadRules();
                // A state's Id comes from the string table; Children stays an int array of
                // indices.
                _states = Map<StateData, StateResource>(SectionFetcher.StateSection, d => new StateResource
                {
                    StateType = d.StateType,
                    Id = _strings[d.IdIndex],
                    Children = GetIntArray(d.ChildrenIndicesIndex),
                });
                // Outputs keep their target renderer node number and two int arrays: output types
                // and output node numbers.
                _outputs = Map<TextureOutputData, TextureOutputResource>(SectionFetcher.TextureOutputsSection, d => new TextureOutputResource
                {
                    TargetRendererNodeIndex = d.TargetRendererNodeIndex,
                    OutputTypes = GetIntArray(d.OutputTypeIndices),
                    OutputNodeIndices = GetIntArray(d.OutputNodeIndices),
                });
                _nodeTranslators = Map<SignalEventTranslatorData, SignalEventTranslatorResource>(SectionFetcher.NodeSignalTranslatorSection, ToTranslator);
                _stateTranslators = Map<SignalEventTranslatorData, SignalEventTranslatorResource>(SectionFetcher.StateSignalTranslatorSection, ToTranslator);
                // Blends are converted by the static ToBlend, with no lookups into other sections.
                _blends = Map<BlendData, BlendDescription>(SectionFetcher.BlendSection, ToBlend);
                // The raw ints are cast straight to the enum types, so the file's numbers must
                // match the enum values.
                _samplers = Map<SamplerData, SamplerDescription>(SectionFetcher.SamplerSection, d => new SamplerDescription
                {
                    MinFilter = (TextureFilter)d.MinFilter,
                    MagFilter = (TextureFilter)d.MagFilter,
                    AddressModeU = (TextureAddressMode)d.AddressModeU,
                    AddressModeV = (TextureAddressMode)d.AddressModeV,
                });
                // Rasterizer records name their viewport and scissor by position in the rectangle
                // section.
                var rectangles = Section<Rectangle>(SectionFetcher.RectangleSection);
                _rasterizers = Map<RasterizerData, RasterizerContextDescription>(SectionFetcher.RasterizerSection, d =>
                {
                    // The viewport is copied member by member: rectangle (10, 20, 300, 200) gives
                    // Left 10, Top 20, Width 300 and Height 200.
                    var viewPort = rectangles[d.ViewPortRectangleIndex];
                    return new RasterizerContextDescription
                    {
                        Scissor = rectangles[d.ScissorRectangleIndex],
                        ViewPort = new ViewPort { Left = viewPort.X, Top = viewPort.Y, Width = viewPort.Width, Height = viewPort.Height },
                        ScissorTestEnable = d.ScissorTestEnable != 0,
                        ViewPortEnable = d.ViewPortEnable != 0,
                    };
                });
                // Flags stored as ints read as true when nonzero.
                _stencils = Map<DepthStencilData, DepthStencilDescription>(SectionFetcher.DepthStencilSection, d => new DepthStencilDescription
                {
                    DepthEnable = d.DepthEnable != 0,
                    DepthWriteEnable = d.DepthWriteEnable != 0,
                    DepthFunction = (CompareFunction)d.DepthFunction,
                    StencilEnable = d.StencilEnable != 0,
                    ReferenceValue = d.ReferenceValue,
                    StencilMask = d.StencilMask,
                    StencilWriteMask = d.StencilWriteMask,
                    Fail = (StencilOperation)d.Fail,
                    ZFail = (StencilOperation)d.ZFail,
                    ZPass = (StencilOperation)d.ZPass,
                    StencilFunction = (CompareFunction)d.StencilFunction,
                });
                // The four edges become an origin and an extent: Left -1, Top 1, Right 1 and
                // Bottom -1 give RectangleF(-1, 1, 2, -2). A Bottom smaller than Top therefore
                // yields a negative height.
                _projections = Map<ProjectionData, ProjectionDescription>(SectionFetcher.ProjectionSection, d => new ProjectionDescription
                {
                    Mode = (ProjectionMode)d.Mode,
                    Planes = new RectangleF(d.Left, d.Top, d.Right - d.Left, d.Bottom - d.Top),
                    Near = d.Near,
                    Far = d.Far,
                    Transform = d.Transform,
                });
                // Effects keep their int array of effect indices and the number of the node they
                // belong to.
                _effects = Map<EffectData, EffectResource>(SectionFetcher.EffectSection, d => new EffectResource
                {
                    Effects = GetIntArray(d.EffectIndicesIndex),
                    NodeIndex = d.NodeIndex,
                });
                // Bone bindings name the skinner node and the bone nodes by node number.
                _boneBindings = Map<BoneBindingData, BoneBindingResource>(SectionFetcher.BoneBindingSection, d => new BoneBindingResource
                {
                    SkinnerNodeIndex = d.SkinnerNodeIndex,
                    BoneNodeIndices = GetIntArray(d.BoneNodeIndicesIndex),
                });
                // Render pass bindings keep their node number and int arrays of material and
                // effect indices.
                _renderPassBindings = Map<RenderPassBindingData, RenderPassBindingResource>(SectionFetcher.RenderPassBindingSection, d => new RenderPassBindingResource
                {
                    NodeIndex = d.NodeIndex,
                    MaterialIndices = GetIntArray(d.MaterialIndicesIndex),
                    Effect = GetIntArray(d.EffectIndicesIndex),
                });
                // Material colours are positions in the ColorF section.
                var colors = Section<ColorF>(SectionFetcher.ColorFSection);
                // Texture names are looked up in _strings directly, so every name index must be in
                // range. Shininess is not a float in the record but an index into the int section,
                // whose bits DecodeValue reads as a float.
                _materials = Map<MaterialData, MaterialDescription>(SectionFetcher.MaterialSection, d => new MaterialDescription
                {
                    DiffuseTextureName = _strings[d.DiffuseNameIndex],
                    NormalTextureName = _strings[d.NormalNameIndex],
                    SpecularColorTextureName = _strings[d.SpecularColorNameIndex],
                    ReflectionTextureName = _strings[d.ReflectionNameIndex],
                    BlendDescription = _blends[d.BlendIndex],
                    SamplerDescription = _samplers[d.SamplerIndex],
                    Parameters = new MaterialParameters
                    {
                        AmbientColor = colors[d.AmbientColorIndex],
                        DiffuseColor = colors[d.DiffuseColorIndex],
                        SpecularColor = colors[d.SpecularColorIndex],
                        Shininess = (float)DecodeValue(PropertyTypeResource.Float, (int)d.Shininess),
                    },
                });
                _sceneTablesBuilt = true;
            }
        }

        /// <summary>
        /// Converts every record of a section in order, so result[i] comes from record i and
        /// indices stored in the file carry over unchanged.
        /// </summary>
        private TResult[] Map<TData, TResult>(int section, Func<TData, TResult> convert) where TData : struct
        {
            var records = Section<TData>(section);
            var result = new TResult[records.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = convert(records[i]);
            return result;
        }

        /// <summary>
        /// PropertyTypes follows the order of the node type's property list. A node's
        /// PropertiesIndices are positions in this array, not in the property section.
        /// </summary>
        private NodeTypeResource ToNodeType(NodeTypeData data)
        {
            // The node type lists its properties by position in the shared property section, so
            // several node types can point at the same property record.
            var propertyIndices = GetIntArray(data.PropertiesIndicesIndex);
            var properties = Section<PropertyData>(SectionFetcher.PropertySection);
            var propertyTypes = new PropertyTypeResource[propertyIndices.Length];
            for (int i = 0; i < propertyTypes.Length; i++)
            {
                var property = properties[propertyIndices[i]];
                // ValueType is kept as the property's Type, which FillNode passes to DecodeValue.
                propertyTypes[i] = new PropertyTypeResource { Name = _strings[property.NameIndex], Type = property.ValueType };
            }

            var methodIndices = GetIntArray(data.MethodsIndicesIndex);
            var methods = Section<MethodData>(SectionFetcher.MethodSection);
            var methodTypes = new MethodTypeResource[methodIndices.Length];
            for (int i = 0; i < methodTypes.Length; i++)
            {
                var method = methods[methodIndices[i]];
                // Method parameter types stay as the raw int array of type ids.
                methodTypes[i] = new MethodTypeResource { Name = _strings[method.NameIndex], ParameterTypes = GetIntArray(method.ValueTypesIndices) };
            }

            return new NodeTypeResource
            {
                Type = NodeTypeResource.RawTypeToEffective(data.NodeType),
                PropertyTypes = propertyTypes,
                MethodTypes = methodTypes,
            };
        }

        /// <summary>
        /// Signal names come from the string table; the other lists stay as int arrays.
        /// </summary>
        private SignalEventTranslatorResource ToTranslator(SignalEventTranslatorData data)
        {
            return new SignalEventTranslatorResource
            {
                SourceIndex = data.SourceIndex,
                SignalName = _strings[data.SignalNameIndex],
                ParameterTypes = GetIntArray(data.ParameterTypesIndices),
                TargetStates = GetIntArray(data.TargetStatesIndices),
                TargetRules = GetIntArray(data.TargetRulesIndices),
            };
        }

        /// <summary>
        /// Static because it needs no other section: every field is a cast or a nonzero test on the
        /// record.
        /// </summary>
        private static BlendDescription ToBlend(BlendData data)
        {
            return new BlendDescription
            {
                Enable = data.Enable != 0,
                BlendFunction = (BlendFunction)data.BlendFunction,
                BlendAlphaFunction = (BlendFunction)data.BlendAlphaFunction,
                SourceBlendFactor = (BlendFactor)data.SourceBlendFactor,
                SourceAlphaBlendFactor = (BlendFactor)data.SourceAlphaBlendFactor,
                DestinationBlendFactor = (BlendFactor)data.DestinationBlendFactor,
                DestinationAlphaBlendFactor = (BlendFactor)data.DestinationAlphaBlendFactor,
                ColorWriteMask = (ColorWriteMask)data.ColorWriteMask,
            };
        }

        /// <summary>
        /// Concatenates the node sections in NodeSectionsOrder, so a node's number is its position
        /// in that run. If a container section of 2 records is listed before a NodeSection of 3,
        /// the containers are nodes 0 and 1 and the plain nodes are 2 to 4.
        /// </summary>
        private NodeResource[] ReadNodes()
        {
            var nodes = new List<NodeResource>();
            foreach (var section in _fetcher.NodeSectionsOrder)
            {
                // Only NodeSection holds plain NodeData; every other section in the order is read
                // as ContainerNodeData.
                if (section == SectionFetcher.NodeSection)
                {
                    var records = Section<NodeData>(section);
                    for (int i = 0; i < records.Length; i++)
                        nodes.Add(FillNode(new NodeResource(), records[i]));
                }
                else
                {
                    var records = Section<ContainerNodeData>(section);
                    for (int i = 0; i < records.Length; i++)
                    {
                        // Container children are kept as an int array of node numbers.
                        var container = new ContainerResource { Children = GetIntArray(records[i].ChildrenIndicesIndex) };
                        nodes.Add(FillNode(container, records[i].NodeData));
                    }
                }
            }
            // Position in this array is the node number.
            return nodes.ToArray();
        }

        /// <summary>
        /// The node's properties are indices into its type's property list; each value is read as
        /// that property's type.
        /// </summary>
        private NodeResource FillNode(NodeResource node, NodeData data)
        {
            // Reads _nodeTypes, so node types must be built first.
            node.NodeType = _nodeTypes[data.NodeTypeIndex];
            node.PropertiesIndices = GetIntArray(data.PropertiesIndicesIndex);
            var values = GetIntArray(data.ValuesIndicesIndex);
            // There is one slot per property index. When the value list is shorter, the extra
            // slots stay null, and extra values are ignored. With 3 property indices and 2 values,
            // PropertiesValue[2] is null.
            node.PropertiesValue = new object[node.PropertiesIndices.Length];
            for (int i = 0; i < node.PropertiesValue.Length && i < values.Length; i++)
                node.PropertiesValue[i] = DecodeValue(node.NodeType.PropertyTypes[node.PropertiesIndices[i]].Type, values[i]);
            return node;
        }

        /// <summary>
        /// Concatenated in ActionSectionsOrder the same way as nodes. A section kind not listed in
        /// the switch adds no actions.
        /// </summary>
        private ActionResource[] ReadActions()
        {
            var actions = new List<ActionResource>();
            foreach (var section in _fetcher.ActionSectionsOrder)
            {
                switch (section)
                {
                    case SectionFetcher.DiscreteSection:
                        // The discrete value is decoded here by its ValueType, so the action holds
                        // the ready value.
                        Each<DiscreteActionData>(section, d => actions.Add(new DiscreteActionResource
                        {
                            ActionType = ActionResource.DiscreteAction,
                            ValueType = d.ValueType,
                            Value = DecodeValue(d.ValueType, d.ValueIndex),
                            Duration = d.Duration,
                        }));
                        break;
                    case SectionFetcher.LinearInterpolateSection:
                        // A linear interpolation record converts directly through FillInterpolate.
                        Each<LinearInterpolateActionData>(section, d => actions.Add(FillInterpolate(new LinearInterpolateActionResource(), d, ActionResource.LinearInterpolateAction)));
                        break;
                    case SectionFetcher.InterpolateSection:
                        // FillInterpolate fills the embedded linear data and returns it typed as
                        // the base class, so the cast recovers the InterpolateActionResource
                        // created here.
                        Each<InterpolateActionData>(section, d =>
                        {
                            var action = (InterpolateActionResource)FillInterpolate(new InterpolateActionResource(), d.InterpolateData, ActionResource.InterpolateAction);
                            action.InterpolateType = d.InterpolateType;
                            // Control points are decoded with the same value type as the start and
                            // end values.
                            var points = GetIntArray(d.ControlPointsIndicesIndex);
                            action.ControlPoints = new object[points.Length];
                            for (int i = 0; i < points.Length; i++)
                                action.ControlPoints[i] = DecodeValue(d.InterpolateData.ValueType, points[i]);
                            action.TimeFunctionType = d.TimeFunctionType;
                            // Time function parameters are float bit patterns stored in an int
                            // array.
                            action.TimeFunctionParameters = Floats(d.TimeFunctionParametersIndicesIndex);
                            actions.Add(action);
                        });
                        break;
                    case SectionFetcher.SequenceSection:
                    case SectionFetcher.ParallelSection:
                        // Sequence and parallel records are each a single int, the int array index
                        // of the children; only the action type differs.
                        int type = section == SectionFetcher.SequenceSection ? ActionResource.SequenceAction : ActionResource.ParallelAction;
                        Each<int>(section, d => actions.Add(new ActionContainerResource { ActionType = type, Children = GetIntArray((uint)d) }));
                        break;
                    case SectionFetcher.EmptySection:
                        // An empty action record is one int, its duration.
                        Each<int>(section, d => actions.Add(new EmptyActionResource { ActionType = ActionResource.EmptyAction, Duration = d }));
                        break;
                    case SectionFetcher.TimedSection:
                        // Both timed forms produce a TimedActionResource. This record has no
                        // iteration count, so Iterations keeps its default.
                        Each<TimedActionData>(section, d => actions.Add(new TimedActionResource { ActionType = ActionResource.TimedAction, Duration = d.Duration, ChildIndex = d.ChildIndex }));
                        break;
                    case SectionFetcher.TimedSection2:
                        Each<TimedActionData2>(section, d => actions.Add(new TimedActionResource { ActionType = ActionResource.TimedAction, Duration = d.Duration, Iterations = d.Iterations, ChildIndex = d.ChildIndex }));
                        break;
                    case SectionFetcher.RepeatSection:
                        // A repeat keeps its iteration count and the number of its single child
                        // action.
                        Each<RepeatActionData>(section, d => actions.Add(new RepeatActionResource { ActionType = ActionResource.RepeatAction, Iterations = d.Iterations, ChildIndex = d.ChildIndex }));
                        break;
                    case SectionFetcher.MethodActionSection:
                        // Parameters are decoded pairwise from types and value indices, cut to the
                        // shorter list by DecodeValues.
                        Each<MethodActionData>(section, d =>
                        {
                            var parameterTypes = GetIntArray(d.ValueTypesIndices);
                            actions.Add(new MethodActionResource
                            {
                                ActionType = ActionResource.MethodAction,
                                DoOnInterrupt = d.DoOnInterrupt != 0,
                                ParameterTypes = parameterTypes,
                                Parameters = DecodeValues(parameterTypes, GetIntArray(d.ValuesIndices)),
                            });
                        });
                        break;
                    case SectionFetcher.SequenceExSection:
                        // SequenceEx children come through an int array as sequence children do,
                        // with a time function whose parameters are float bits.
                        Each<SequenceExData>(section, d => actions.Add(new SequenceExActionResource
                        {
                            ActionType = ActionResource.SequenceExAction,
                            Children = GetIntArray(d.ChildrenIndex),
                            TimeFunctionType = d.TimeFunctionType,
                            TimeFunctionParameters = Floats(d.TimeFunctionParametersIndicesIndex),
                        }));
                        break;
                    case SectionFetcher.HitTesterActionSection:
                        // Stored under the EventFilterAction type. Edge is narrowed to a byte,
                        // keeping only its low eight bits.
                        Each<HitTesterActionData>(section, d => actions.Add(new HitTesterActionResource
                        {
                            ActionType = ActionResource.EventFilterAction,
                            Duration = d.Duration,
                            Active = d.Active != 0,
                            Edge = (byte)d.Edge,
                        }));
                        break;
                    case SectionFetcher.SpineSetAnimationSection:
                    case SectionFetcher.SpineAddAnimationSection:
                        // Set and add records share a shape; the section decides the action type.
                        int spineType = section == SectionFetcher.SpineSetAnimationSection ? ActionResource.SetSpineAnimationAction : ActionResource.AddSpineAnimationAction;
                        Each<SpineAnimationActionData>(section, d => actions.Add(new SpineAnimationActionResource
                        {
                            ActionType = spineType,
                            Name = _strings[d.NameIndex],
                            Duration = d.Duration,
                            Track = d.Track,
                            MixDuration = d.MixDuration,
                            Delay = d.Delay,
                            Loop = d.Loop != 0,
                        }));
                        break;
                }
            }
            // Position in this array is the action's number.
            return actions.ToArray();
        }

        /// <summary>
        /// Shared by linear and curve interpolation: both endpoints are decoded with the record's
        /// ValueType.
        /// </summary>
        private LinearInterpolateActionResource FillInterpolate(LinearInterpolateActionResource action, LinearInterpolateActionData data, int actionType)
        {
            action.ActionType = actionType;
            action.ValueType = data.ValueType;
            action.StartValue = DecodeValue(data.ValueType, data.StartValueIndex);
            action.EndValue = DecodeValue(data.ValueType, data.EndValueIndex);
            action.Duration = data.Duration;
            return action;
        }

        /// <summary>
        /// Uses the same concatenation scheme as actions, in RuleSectionsOrder. Section kinds not
        /// listed add no rules.
        /// </summary>
        private RuleResource[] ReadRules()
        {
            var rules = new List<RuleResource>();
            foreach (var section in _fetcher.RuleSectionsOrder)
            {
                switch (section)
                {
                    case SectionFetcher.ParameterRuleSection:
                        Each<ParameterRuleData>(section, d =>
                        {
                            // Parameter rules decode their parameters as method actions do;
                            // Comparers stays a raw int array.
                            var parameterTypes = GetIntArray(d.ParameterTypesIndices);
                            rules.Add(new ParameterRuleResource
                            {
                                RuleType = d.RuleData.RuleType,
                                ParameterTypes = parameterTypes,
                                Parameters = DecodeValues(parameterTypes, GetIntArray(d.ParameterIndices)),
                                Comparers = GetIntArray(d.ComparersIndices),
                            });
                        });
                        break;
                    case SectionFetcher.AllRuleSection:
                        // All-rule children are an int array of rule numbers.
                        Each<AllRuleData>(section, d => rules.Add(new AllRuleResource { RuleType = d.RuleData.RuleType, Children = GetIntArray(d.ChildrenIndicesIndex) }));
                        break;
                    case SectionFetcher.SwitchRuleSection:
                        // A switch rule keeps ChildrenIndex as a plain int, not resolved through
                        // GetIntArray as the all-rule children are.
                        Each<SwitchRuleData>(section, d => rules.Add(new SwitchRuleResource { RuleType = d.RuleData.RuleType, Children = (int)d.ChildrenIndex }));
                        break;
                }
            }
            // Position in this array is the rule's number.
            return rules.ToArray();
        }

        /// <summary>
        /// Visits the records in file order. ReadActions and ReadRules rely on this order for their
        /// numbering.
        /// </summary>
        private void Each<T>(int section, Action<T> action) where T : struct
        {
            var records = Section<T>(section);
            for (int i = 0; i < records.Length; i++)
                action(records[i]);
        }

        /// <summary>
        /// Each int is reinterpreted bit for bit: 1065353216 (0x3F800000) gives 1.0f.
        /// </summary>
        private float[] Floats(uint arrayIndex)
        {
            var bits = GetIntArray(arrayIndex);
            var result = new float[bits.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = BitConverter.Int32BitsToSingle(bits[i]);
            return result;
        }

        private object[] DecodeValues(UnsafeArray<int> types, UnsafeArray<int> indices)
        {
            // Types and indices are paired by position and cut to the shorter list: 3 types and 2
            // indices give 2 values.
            var values = new object[Math.Min(types.Length, indices.Length)];
            for (int i = 0; i < values.Length; i++)
                values[i] = DecodeValue(types[i], indices[i]);
            return values;
        }

        /// <summary>
        /// One value of a property type from the section that holds that type.
        /// </summary>
        private object DecodeValue(int type, int index)
        {
            // The type chooses the section, and index is the position in it.
            switch (type)
            {
                // Bool, int, float and colour share the int section; a bool is any nonzero int.
                case PropertyTypeResource.Bool: return Section<int>(SectionFetcher.IntSection)[index] != 0;
                case PropertyTypeResource.Int: return Section<int>(SectionFetcher.IntSection)[index];
                // The float is the int's bit pattern, not a converted number.
                case PropertyTypeResource.Float: return BitConverter.Int32BitsToSingle(Section<int>(SectionFetcher.IntSection)[index]);
                // The int is reinterpreted as unsigned, so a negative int gives a colour with its
                // top bit set.
                case PropertyTypeResource.Color: return new Color((uint)Section<int>(SectionFetcher.IntSection)[index]);
                // Strings index the string table directly, not a section.
                case PropertyTypeResource.String: return _strings[index];
                // Each struct type has its own section and is returned boxed.
                case PropertyTypeResource.Vector2D: return Section<Vector2D>(SectionFetcher.Vector2DSection)[index];
                case PropertyTypeResource.Size: return Section<Size>(SectionFetcher.SizeSection)[index];
                case PropertyTypeResource.Rectangle: return Section<Rectangle>(SectionFetcher.RectangleSection)[index];
                case PropertyTypeResource.ColorF: return Section<ColorF>(SectionFetcher.ColorFSection)[index];
                case PropertyTypeResource.Vector3D: return Section<Vector3D>(SectionFetcher.Vector3DSection)[index];
                // The value is an int array of (type, index) pairs, decoded one by one and
                // recursing for nested arrays. With five ints, two items are read and the fifth is
                // ignored.
                case PropertyTypeResource.ObjectArray:
                    var pairs = GetIntArray((uint)index);
                    var items = new object[pairs.Length / 2];
                    // items[i] reads pairs[2i] and pairs[2i + 1]; for i = 1, that is the third and
                    // fourth ints.
                    for (int i = 0; i < items.Length; i++)
                        items[i] = DecodeValue(pairs[2 * i], pairs[2 * i + 1]);
                    return items;
                default:
                    // An unknown type id throws. During BuildSceneTables this aborts the build and
                    // leaves the tables unbuilt.
                    throw new NotSupportedException("Unknown property type " + type);
            }
        }
    }
}
