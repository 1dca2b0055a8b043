/*
 * Splits a raw package buffer into typed sections and records where each section's elements lie,
 * without reading the elements themselves. The constructor walks a run of records, each an int32
 * section id, a uint32 byte size and a payload. For each id that has an entry in the static
 * Fetchers table, it stores the result in Sections at that id. Each fetcher reads an element count
 * at the start of the payload and returns a description: a pointer into the buffer just past that
 * count, the element's byte size and the count. Node, action and rule fetchers also append their
 * id to an order list, so the stream order of those kinds survives even though Sections is indexed
 * by id.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;
using Evtero.Graphics;
using Evtero.Particles.Emotion;
using Evtero.Resource.Sprite;
using Rectangle = Evtero.Rectangle;
using Evtero.Resource.BitmapFont;
using SubGlyphResource = Evtero.Resource.BitmapFont.SubGlyphResource;

namespace Evtero.Resource.Package {
    /// <summary>
    /// Instances are filled entirely by the constructor; afterwards callers read Sections and the
    /// three order lists. The descriptions hold pointers into the buffer passed to the constructor,
    /// so that memory must stay valid and in place for as long as they are used.
    /// </summary>
    public class SectionFetcher {
        /// <summary>
        /// Section ids are the int32 keys read from each record header, and they index both
        /// Sections and Fetchers directly. Ids with no constant, such as 0, 0xA, 0xF, 0x10, 0x12,
        /// 0x38, 0x39 and 0x43, have no fetcher, so their payloads are skipped.
        /// </summary>
        public const int Vector2DSection = 1;
        public const int StringSection = 2;
        public const int IntArraySection = 3;
        public const int DataSection = 4;
        public const int PropertySection = 5;
        public const int SpriteFrameSection = 6;
        public const int SpriteSheetSection = 7;
        public const int GlyphFrameSection = 8;
        public const int GlyphMapSection = 9;
        public const int NodeSection = 0xB;
        public const int ContainerSection = 0xC;
        public const int IntSection = 0xD;
        public const int SizeSection = 0xE;
        public const int BlendSection = 0x11;
        public const int TextureOutputsSection = 0x13;
        public const int RectangleSection = 0x14;
        public const int DiscreteSection = 0x15;
        public const int LinearInterpolateSection = 0x16;
        public const int InterpolateSection = 0x17;
        public const int EmptySection = 0x18;
        public const int SequenceSection = 0x19;
        public const int ParallelSection = 0x1A;
        public const int TimedSection = 0x1B;
        public const int RepeatSection = 0x1C;
        public const int ActionConnectionsSection = 0x1D;
        public const int MethodActionSection = 0x1E;
        public const int ColorFSection = 0x1F;
        public const int MethodSection = 0x20;
        public const int NodeTypeSection = 0x21;
        public const int StateSection = 0x22;
        public const int StateBindingSection = 0x23;
        public const int OnEnterConnectionSection = 0x24;
        public const int TransitionSection = 0x25;
        public const int ParameterRuleSection = 0x26;
        public const int NodeSignalTranslatorSection = 0x27;
        public const int StateSignalTranslatorSection = 0x28;
        public const int EffectSection = 0x29;
        public const int BlendStateBindingSection = 0x2A;
        public const int ParticleEmitterLegacySection = 0x2B;
        public const int ParticleLayerLegacySection = 0x2C;
        public const int ParticlesSection = 0x2D;
        public const int MeshSection = 0x2E;
        public const int MeshVertexSection = 0x2F;
        public const int SkinnedVertexSection = 0x30;
        public const int BoneVertexSection = 0x31;
        public const int SkinnedMeshSection = 0x32;
        public const int ParentModelBindingSection = 0x33;
        public const int ByteSection = 0x34;
        public const int PolylineSection = 0x35;
        public const int ActionBindingSection = 0x36;
        public const int OnTransitionConnectionSection = 0x37;
        public const int SceneV31Section = 0x3A;
        public const int SamplerSection = 0x3B;
        public const int RasterizerSection = 0x3C;
        public const int DepthStencilSection = 0x3D;
        public const int ProjectionSection = 0x3E;
        public const int SamplerStateBindingSection = 0x3F;
        public const int RasterizerStateBindingSection = 0x40;
        public const int StencilStateBindingSection = 0x41;
        public const int ProjectionStateBindingSection = 0x42;
        public const int LayoutElementBindingSection = 0x44;
        public const int LayoutContentBindingSection = 0x45;
        public const int LayeredGlyphMapSection = 0x46;
        public const int SubGlyphSection = 0x47;
        public const int TimedSection2 = 0x48;
        public const int LightMapNodeBindingSection = 0x49;
        public const int TextureOptionSection = 0x4A;
        public const int OnEnteringConnectionSection = 0x4B;
        public const int TextEditorBindingSection = 0x4C;
        public const int ImageHitTesterSection = 0x4D;
        public const int SequenceExSection = 0x4E;
        public const int ImageHitTesterBindingSection = 0x4F;
        public const int HitTesterActionSection = 0x50;
        public const int Vector3DSection = 0x51;
        public const int PhysicsCircleShapeSection = 0x52;
        public const int PhysicsPolygonShapeSection = 0x53;
        public const int PhysicsChainShapeSection = 0x54;
        public const int PhysicsEdgeShapeSection = 0x55;
        public const int PhysicsFixtureDefSection = 0x56;
        public const int PhysicsFixtureBindingSection = 0x57;
        public const int PhysicsBodyDefSection = 0x58;
        public const int PhysicsBodyBindingSection = 0x59;
        public const int PhysicsDistanceJointDefSection = 0x5A;
        public const int PhysicsFrictionJointDefSection = 0x5B;
        public const int PhysicsGearJointDefSection = 0x5C;
        /// <summary>
        /// Written in decimal: 93 is 0x5D, which keeps the run of physics joint ids contiguous
        /// between 0x5C and 0x5E.
        /// </summary>
        public const int PhysicsMotorJointDefSection = 93;
        public const int PhysicsPrismaticJointDefSection = 0x5E;
        public const int PhysicsPulleyJointDefSection = 0x5F;
        /// <summary>
        /// Likewise 96 is 0x60, between 0x5F and 0x61.
        /// </summary>
        public const int PhysicsRevoluteJointDefSection = 96;
        public const int PhysicsRopeJointDefSection = 0x61;
        public const int PhysicsWeldJointDefSection = 0x62;
        public const int PhysicsWheelJointDefSection = 0x63;
        public const int PhysicsJointBindingSection = 0x64;
        public const int ParticleKeyFrameSection = 0x65;
        public const int ParticleEmitterSection = 0x66;
        public const int ParticleLayerSection = 0x67;
        public const int ScrollBarBindingSection = 0x68;
        public const int ScrollContentBindingSection = 0x69;
        public const int TextureSheetSection = 0x6A;
        public const int ParticleLayer2Section = 0x6B;
        public const int ParticleEmitter2Section = 0x6C;
        public const int ParticleKeyFrame2Section = 0x6D;
        public const int Ik3BindingSection = 0x6E;
        public const int Ik2BindingSection = 0x6F;
        public const int BlendTransformBindingSection = 0x70;
        public const int BoneBindingSection = 0x71;
        public const int MaterialSection = 0x72;
        public const int RenderPassBindingSection = 0x73;
        public const int CameraNodeBindingSection = 0x74;
        public const int ViewNodeBindingSection = 0x75;
        public const int PointLightNodeBindingSection = 0x76;
        public const int DirectionLightBindingSection = 0x77;
        public const int BlendPositionBindingSection = 0x78;
        public const int MagneticPointBindingSection = 0x79;
        public const int AllRuleSection = 0x7A;
        public const int SwitchRuleSection = 0x7B;
        public const int SpineAddAnimationSection = 0x7C;
        public const int SpineSetAnimationSection = 0x7D;
        public const int SpineActionBindingSection = 0x7E;
        /// <summary>
        /// 127 is 0x7F, the highest id that fits below MaxSectionCount.
        /// </summary>
        public const int CompressedDataSection = 127;
        /// <summary>
        /// 0x80 (128) sizes both Sections and Fetchers, so accepted ids are 0 through 127. The
        /// constructor ignores any id outside that range rather than indexing with it.
        /// </summary>
        public const int MaxSectionCount = 0x80;
        /// <summary>
        /// Sections keeps only one description per id, so the order in which node and container
        /// sections appeared is kept here. If an id occurs twice, Sections holds the last payload
        /// but the list gets two entries. The capacities passed to these lists are starting sizes
        /// only; the lists grow as needed.
        /// </summary>
        public readonly List<int> NodeSectionsOrder = new List<int>(5);
        /// <summary>
        /// Receives every action-kind id (discrete, interpolations, sequence, parallel, repeat,
        /// timed, empty, method, hit tester, spine animations) in stream order.
        /// </summary>
        public readonly List<int> ActionSectionsOrder = new List<int>(9);
        /// <summary>
        /// Receives parameter, all and switch rule ids in stream order.
        /// </summary>
        public readonly List<int> RuleSectionsOrder = new List<int>(1);
        /// <summary>
        /// Indexed by section id. An id that never appears, or that has no fetcher, keeps its
        /// default value.
        /// </summary>
        public readonly UnsafeArrayDescription[] Sections = new UnsafeArrayDescription[MaxSectionCount];
        /// <summary>
        /// Built once for the type by MakeFetchers. A null entry means the id is not understood,
        /// and its payload is skipped.
        /// </summary>
        private static readonly Func<SectionFetcher, UnsafeBinaryReader, UnsafeArrayDescription>[] Fetchers = MakeFetchers();

        /// <summary>
        /// Builds the id-to-fetcher table. Each delegate receives the fetcher under construction
        /// and the reader positioned at the payload start. Most ignore the instance and only
        /// describe the payload as an array of one unmanaged type. Several ids share an element
        /// type: the five GPU state binding ids all use GpuStateBindingData, OnEnter and OnEntering
        /// both use OnEnterConnectionData, the two signal translators share
        /// SignalEventTranslatorData, and DataSection and CompressedDataSection both use
        /// DataDecription. Any slot not assigned here stays null.
        /// </summary>
        private static Func<SectionFetcher, UnsafeBinaryReader, UnsafeArrayDescription>[] MakeFetchers() {
            var fetchers = new Func<SectionFetcher, UnsafeBinaryReader, UnsafeArrayDescription>[MaxSectionCount];
            fetchers[Vector2DSection] = (_, r) => FetchValue<Vector2D>(r);
            fetchers[Vector3DSection] = (_, r) => FetchValue<Vector3D>(r);
            fetchers[SizeSection] = (_, r) => FetchValue<Size>(r);
            fetchers[IntSection] = (_, r) => FetchValue<int>(r);
            fetchers[StringSection] = (_, r) => FetchValue<StringData>(r);
            fetchers[IntArraySection] = (_, r) => FetchValue<ArrayData>(r);
            fetchers[RectangleSection] = (_, r) => FetchValue<Rectangle>(r);
            fetchers[ColorFSection] = (_, r) => FetchValue<ColorF>(r);
            fetchers[DataSection] = (_, r) => FetchValue<DataDecription>(r);
            fetchers[PropertySection] = (_, r) => FetchValue<PropertyData>(r);
            fetchers[MethodSection] = (_, r) => FetchValue<MethodData>(r);
            fetchers[NodeTypeSection] = (_, r) => FetchValue<NodeTypeData>(r);
            fetchers[SpriteSheetSection] = (_, r) => FetchValue<SpriteSheetData>(r);
            fetchers[SpriteFrameSection] = (_, r) => FetchValue<SpriteFrameResource>(r);
            fetchers[GlyphFrameSection] = (_, r) => FetchValue<GlyphResource>(r);
            fetchers[GlyphMapSection] = (_, r) => FetchValue<GlyphMapData>(r);
            fetchers[SceneV31Section] = (_, r) => FetchValue<SceneData2>(r);
            fetchers[BlendSection] = (_, r) => FetchValue<BlendData>(r);
            fetchers[SamplerSection] = (_, r) => FetchValue<SamplerData>(r);
            fetchers[RasterizerSection] = (_, r) => FetchValue<RasterizerData>(r);
            fetchers[DepthStencilSection] = (_, r) => FetchValue<DepthStencilData>(r);
            fetchers[ProjectionSection] = (_, r) => FetchValue<ProjectionData>(r);
            fetchers[BlendStateBindingSection] = (_, r) => FetchValue<GpuStateBindingData>(r);
            fetchers[SamplerStateBindingSection] = (_, r) => FetchValue<GpuStateBindingData>(r);
            fetchers[RasterizerStateBindingSection] = (_, r) => FetchValue<GpuStateBindingData>(r);
            fetchers[StencilStateBindingSection] = (_, r) => FetchValue<GpuStateBindingData>(r);
            fetchers[ProjectionStateBindingSection] = (_, r) => FetchValue<GpuStateBindingData>(r);
            fetchers[EffectSection] = (_, r) => FetchValue<EffectData>(r);
            fetchers[TextureOutputsSection] = (_, r) => FetchValue<TextureOutputData>(r);
            fetchers[ActionConnectionsSection] = (_, r) => FetchValue<ActionConnectionData>(r);
            fetchers[StateBindingSection] = (_, r) => FetchValue<StateBindingData>(r);
            fetchers[OnEnterConnectionSection] = (_, r) => FetchValue<OnEnterConnectionData>(r);
            fetchers[OnEnteringConnectionSection] = (_, r) => FetchValue<OnEnterConnectionData>(r);
            fetchers[TransitionSection] = (_, r) => FetchValue<TransitionData>(r);
            fetchers[NodeSignalTranslatorSection] = (_, r) => FetchValue<SignalEventTranslatorData>(r);
            fetchers[StateSignalTranslatorSection] = (_, r) => FetchValue<SignalEventTranslatorData>(r);
            fetchers[StateSection] = (_, r) => FetchValue<StateData>(r);
            fetchers[ParticleEmitterLegacySection] = (_, r) => FetchValue<EmitterDataLegacy>(r);
            fetchers[ParticleLayerLegacySection] = (_, r) => FetchValue<ParticleLayerDataLegacy>(r);
            fetchers[ParticlesSection] = (_, r) => FetchValue<ParticlesData>(r);
            fetchers[MeshSection] = (_, r) => FetchValue<MeshData>(r);
            fetchers[MeshVertexSection] = (_, r) => FetchValue<VertexPosition2DTexture>(r);
            fetchers[SkinnedVertexSection] = (_, r) => FetchValue<SkinnedVertex>(r);
            fetchers[BoneVertexSection] = (_, r) => FetchValue<BoneVertex>(r);
            fetchers[SkinnedMeshSection] = (_, r) => FetchValue<SkinnedMeshData>(r);
            fetchers[ParentModelBindingSection] = (_, r) => FetchValue<ParentModelBindingData>(r);
            fetchers[LightMapNodeBindingSection] = (_, r) => FetchValue<LightMapNodeBindingData>(r);
            fetchers[ByteSection] = (_, r) => FetchValue<byte>(r);
            fetchers[PolylineSection] = (_, r) => FetchValue<PolylineData>(r);
            fetchers[ActionBindingSection] = (_, r) => FetchValue<ActionBindingData>(r);
            fetchers[OnTransitionConnectionSection] = (_, r) => FetchValue<OnTransitionConnectionData>(r);
            fetchers[LayoutElementBindingSection] = (_, r) => FetchValue<LayoutElementBindingData>(r);
            fetchers[LayoutContentBindingSection] = (_, r) => FetchValue<LayoutContentBindingData>(r);
            fetchers[LayeredGlyphMapSection] = (_, r) => FetchValue<SubGlyphMapData>(r);
            fetchers[SubGlyphSection] = (_, r) => FetchValue<SubGlyphResource>(r);
            fetchers[TextureOptionSection] = (_, r) => FetchValue<TextureOptionData>(r);
            fetchers[TextEditorBindingSection] = (_, r) => FetchValue<TextEditorBindingData>(r);
            fetchers[ImageHitTesterSection] = (_, r) => FetchValue<ImageHitTesterData>(r);
            fetchers[ImageHitTesterBindingSection] = (_, r) => FetchValue<HitTesterBindingData>(r);
            fetchers[ScrollBarBindingSection] = (_, r) => FetchValue<ScrollBarBindingData>(r);
            fetchers[ScrollContentBindingSection] = (_, r) => FetchValue<ScrollContentBindingData>(r);
            fetchers[ParticleKeyFrameSection] = (_, r) => FetchValue<KeyFrame>(r);
            fetchers[ParticleEmitterSection] = (_, r) => FetchValue<EmitterData>(r);
            fetchers[ParticleLayerSection] = (_, r) => FetchValue<ParticleLayerData>(r);
            // Texture sheet payloads are described as plain uint elements.
            fetchers[TextureSheetSection] = (_, r) => FetchValue<uint>(r);
            fetchers[ParticleLayer2Section] = (_, r) => FetchValue<ParticleLayerData2>(r);
            fetchers[ParticleEmitter2Section] = (_, r) => FetchValue<EmitterData2>(r);
            fetchers[ParticleKeyFrame2Section] = (_, r) => FetchValue<KeyFrame2>(r);
            fetchers[Ik3BindingSection] = (_, r) => FetchValue<InverseKinematic3BindingData>(r);
            fetchers[Ik2BindingSection] = (_, r) => FetchValue<InverseKinematic2BindingData>(r);
            fetchers[BlendTransformBindingSection] = (_, r) => FetchValue<BlendTransformBindingData>(r);
            fetchers[BoneBindingSection] = (_, r) => FetchValue<BoneBindingData>(r);
            fetchers[MaterialSection] = (_, r) => FetchValue<MaterialData>(r);
            fetchers[RenderPassBindingSection] = (_, r) => FetchValue<RenderPassBindingData>(r);
            fetchers[CameraNodeBindingSection] = (_, r) => FetchValue<CameraNodeBindingData>(r);
            fetchers[ViewNodeBindingSection] = (_, r) => FetchValue<ViewNodeBindingData>(r);
            fetchers[PointLightNodeBindingSection] = (_, r) => FetchValue<PointLightNodeBindingData>(r);
            fetchers[DirectionLightBindingSection] = (_, r) => FetchValue<DirectionLightNodeBindingData>(r);
            fetchers[BlendPositionBindingSection] = (_, r) => FetchValue<BlendPositionBindingData>(r);
            fetchers[MagneticPointBindingSection] = (_, r) => FetchValue<MagneticPointBindingData>(r);
            fetchers[SpineActionBindingSection] = (_, r) => FetchValue<SpineActionBindingData>(r);
            // Described with the same element type as DataSection. No decompression happens here;
            // the description only locates the stored elements.
            fetchers[CompressedDataSection] = (_, r) => FetchValue<DataDecription>(r);
            
            // Rule fetchers append their id to RuleSectionsOrder before describing the payload.
            // The order list is updated even though the description lands in Sections by id.
            fetchers[ParameterRuleSection] = (p, r) => {
                p.RuleSectionsOrder.Add(ParameterRuleSection);
                return FetchValue<ParameterRuleData>(r);
            };
            fetchers[AllRuleSection] = (p, r) => {
                p.RuleSectionsOrder.Add(AllRuleSection);
                return FetchValue<AllRuleData>(r);
            };
            fetchers[SwitchRuleSection] = (p, r) => {
                p.RuleSectionsOrder.Add(SwitchRuleSection);
                return FetchValue<SwitchRuleData>(r);
            };
            
            // Node and container sections also record their stream order, in NodeSectionsOrder.
            fetchers[NodeSection] = (p, r) => {
                p.NodeSectionsOrder.Add(NodeSection);
                return FetchValue<NodeData>(r);
            };
            fetchers[ContainerSection] = (p, r) => {
                p.NodeSectionsOrder.Add(ContainerSection);
                return FetchValue<ContainerNodeData>(r);
            };
            
            // Add and set animation actions share SpineAnimationActionData. The order list is what
            // tells the two ids apart by position.
            fetchers[SpineAddAnimationSection] = (p, r) => {
                p.ActionSectionsOrder.Add(SpineAddAnimationSection);
                return FetchValue<SpineAnimationActionData>(r);
            };
            fetchers[SpineSetAnimationSection] = (p, r) => {
                p.ActionSectionsOrder.Add(SpineSetAnimationSection);
                return FetchValue<SpineAnimationActionData>(r);
            };
            fetchers[DiscreteSection] = (p, r) => {
                p.ActionSectionsOrder.Add(DiscreteSection);
                return FetchValue<DiscreteActionData>(r);
            };
            fetchers[LinearInterpolateSection] = (p, r) => {
                p.ActionSectionsOrder.Add(LinearInterpolateSection);
                return FetchValue<LinearInterpolateActionData>(r);
            };
            fetchers[InterpolateSection] = (p, r) => {
                p.ActionSectionsOrder.Add(InterpolateSection);
                return FetchValue<InterpolateActionData>(r);
            };
            // Sequence, parallel and empty actions store their elements as plain ints. Their
            // meaning is left to the code that reads Sections.
            fetchers[SequenceSection] = (p, r) => {
                p.ActionSectionsOrder.Add(SequenceSection);
                return FetchValue<int>(r);
            };
            fetchers[ParallelSection] = (p, r) => {
                p.ActionSectionsOrder.Add(ParallelSection);
                return FetchValue<int>(r);
            };
            fetchers[RepeatSection] = (p, r) => {
                p.ActionSectionsOrder.Add(RepeatSection);
                return FetchValue<RepeatActionData>(r);
            };
            fetchers[TimedSection] = (p, r) => {
                p.ActionSectionsOrder.Add(TimedSection);
                return FetchValue<TimedActionData>(r);
            };
            fetchers[TimedSection2] = (p, r) => {
                p.ActionSectionsOrder.Add(TimedSection2);
                return FetchValue<TimedActionData2>(r);
            };
            fetchers[SequenceExSection] = (p, r) => {
                p.ActionSectionsOrder.Add(SequenceExSection);
                return FetchValue<SequenceExData>(r);
            };
            fetchers[EmptySection] = (p, r) => {
                p.ActionSectionsOrder.Add(EmptySection);
                return FetchValue<int>(r);
            };
            fetchers[MethodActionSection] = (p, r) => {
                p.ActionSectionsOrder.Add(MethodActionSection);
                return FetchValue<MethodActionData>(r);
            };
            fetchers[HitTesterActionSection] = (p, r) => {
                p.ActionSectionsOrder.Add(HitTesterActionSection);
                return FetchValue<HitTesterActionData>(r);
            };
            // Physics shape, fixture, body and joint sections record no order. Only their
            // description by id is kept.
            fetchers[PhysicsCircleShapeSection] = (_, r) => FetchValue<PhysicsCircleShapeData>(r);
            fetchers[PhysicsPolygonShapeSection] = (_, r) => FetchValue<PhysicsPolygonShapeData>(r);
            fetchers[PhysicsChainShapeSection] = (_, r) => FetchValue<PhysicsChainShapeData>(r);
            fetchers[PhysicsEdgeShapeSection] = (_, r) => FetchValue<PhysicsEdgeShapeData>(r);
            fetchers[PhysicsFixtureDefSection] = (_, r) => FetchValue<PhysicsFixtureDefData>(r);
            fetchers[PhysicsFixtureBindingSection] = (_, r) => FetchValue<PhysicsFixtureBindingData>(r);
            fetchers[PhysicsBodyDefSection] = (_, r) => FetchValue<PhysicsBodyDefData>(r);
            fetchers[PhysicsBodyBindingSection] = (_, r) => FetchValue<PhysicsBodyBindingData>(r);
            fetchers[PhysicsDistanceJointDefSection] = (_, r) => FetchValue<PhysicsDistanceJointDefData>(r);
            fetchers[PhysicsFrictionJointDefSection] = (_, r) => FetchValue<PhysicsFrictionJointDefData>(r);
            fetchers[PhysicsGearJointDefSection] = (_, r) => FetchValue<PhysicsGearJointDefData>(r);
            fetchers[PhysicsMotorJointDefSection] = (_, r) => FetchValue<PhysicsMotorJointDefData>(r);
            fetchers[PhysicsPrismaticJointDefSection] = (_, r) => FetchValue<PhysicsPrismaticJointDefData>(r);
            fetchers[PhysicsPulleyJointDefSection] = (_, r) => FetchValue<PhysicsPulleyJointDefData>(r);
            fetchers[PhysicsRevoluteJointDefSection] = (_, r) => FetchValue<PhysicsRevoluteJointDefData>(r);
            fetchers[PhysicsRopeJointDefSection] = (_, r) => FetchValue<PhysicsRopeJointDefData>(r);
            fetchers[PhysicsWeldJointDefSection] = (_, r) => FetchValue<PhysicsWeldJointDefData>(r);
            fetchers[PhysicsWheelJointDefSection] = (_, r) => FetchValue<PhysicsWheelJointDefData>(r);
            fetchers[PhysicsJointBindingSection] = (_, r) => FetchValue<PhysicsJointBindingData>(r);
            return fetchers;
        }
        
        /// <summary>
        /// Reads sectionCount records from buffer, starting at its first byte. With a count of zero
        /// nothing is read and every Sections entry keeps its default. The id and size are read as
        /// 32-bit values, and the payload begins right after them.
        /// </summary>
        public unsafe SectionFetcher(byte* buffer, uint sectionCount) {
            var reader = new UnsafeBinaryReader(buffer);
            for (int i = 0; i < sectionCount; i++) {
                var section = reader.ReadInt32();
                var size = reader.ReadUInt32();
                // Saved before any fetcher runs, so the jump to the next record depends only on
                // the header's size. It does not depend on how much of the payload a fetcher read.
                // Example: a record at byte 0 with id 0xD and size 12 gives offset 8. The fetcher
                // reads a count at bytes 8 to 11, and the next record is then read from byte 20.
                long offset = reader.Position;
                // Negative ids and ids of 128 or more are not looked up. Their payload is still
                // skipped by the seek below.
                if (section >= 0 && section < MaxSectionCount) {
                    var fetcher = Fetchers[section];
                    // Ids without a fetcher leave Sections untouched. If a known id appears again
                    // later, its description replaces the earlier one.
                    if (fetcher != null)
                        Sections[section] = fetcher.Invoke(this, reader);
                }
                // Seeking from the start to offset + size keeps records aligned whether the
                // section was fetched, unknown or out of range. The sum is a long, so a large uint
                // size cannot wrap an int.
                reader.SetPosition(offset + size, UnsafeBinaryReader.SeekOrigin.Begin);
            }
        }
        
        /// <summary>
        /// Reads the int32 element count at the payload start and describes the elements that
        /// follow it. The pointer is taken after the count, and the element size comes from
        /// sizeof(T), which the unmanaged constraint permits. Example: an IntSection payload whose
        /// count is 3 gives ElementSize 4 and 3 elements, which is 12 bytes starting 4 bytes into
        /// the payload. The reader is not moved past the elements; the constructor's seek handles
        /// that.
        /// </summary>
        private static unsafe UnsafeArrayDescription FetchValue<T>(UnsafeBinaryReader reader) where T : unmanaged {
            int count = reader.ReadInt32();
            return new UnsafeArrayDescription {
                Pointer = reader.CurrentPointer,
                ElementSize = sizeof(T),
                ElementsCount = count
            };
        }
    }
}
