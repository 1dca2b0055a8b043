/*
 * Scene record holding a name index and IndicesArrayIndex, followed by numbered constants from 0
 * to 49. The name of each constant picks one kind of list, such as nodes, states, transitions,
 * render states or physics bindings. Because they are const, the numbers take no room, so the
 * record stays two uint fields, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SceneData2
    {
        public uint NameIndex;
        /// <summary>
        /// Only this field and NameIndex are stored. Constants in a struct are compiled into each
        /// reader, so renumbering one changes what new builds expect but not what data already
        /// written holds.
        /// </summary>
        public uint IndicesArrayIndex;
        /// <summary>
        /// Values run from 0 to 49 and none of them is 25, so 49 names cover 50 numbers, and a
        /// table indexed by them needs 50 entries.
        /// </summary>
        public const uint NodeIndices = 0U;
        public const uint OutputsIndicies = 1U;
        public const uint ActionIndicies = 2U;
        public const uint ConnectionIndicies = 3U;
        public const uint NodeSignalTranslatorIndices = 4U;
        public const uint StateSignalTranslatorIndices = 5U;
        public const uint RulesIndices = 6U;
        public const uint StatesIndices = 7U;
        public const uint StatesBindingIndices = 8U;
        public const uint OnEnterConnectionIndices = 9U;
        public const uint TransitionsIndices = 10U;
        public const uint BlendIndices = 11U;
        public const uint SamplerIndices = 12U;
        public const uint RasterizerIndices = 13U;
        public const uint StencilIndices = 14U;
        public const uint ProjectionIndices = 15U;
        public const uint BlendStateBindingIndices = 16U;
        public const uint SamplerStateBindingIndices = 17U;
        public const uint RasterizerStateBindingIndices = 18U;
        public const uint StencilStateBindingIndices = 19U;
        public const uint ProjectionStateBindingIndices = 20U;
        public const uint EffectIndices = 21U;
        public const uint ActionBindingIndices = 22U;
        public const uint OnTransitionConnectionIndices = 23U;
        public const uint ParentModelBindingIndices = 24U;
        public const uint LayoutElementBindingIndices = 26U;
        public const uint LayoutContentBindingIndices = 27U;
        public const uint LightMapNodeBindingIndices = 28U;
        public const uint OnEnteringConnectionIndices = 29U;
        public const uint TextEditorBindingIndices = 30U;
        public const uint ImageHitTesterIndices = 31U;
        public const uint ImageHitTesterBindingIndices = 32U;
        public const uint PhysicsWorldBindingIndices = 33U;
        public const uint PhysicsBodyBindingIndices = 34U;
        public const uint PhysicsJointBindingIndices = 35U;
        public const uint ScrollBarBindingIndices = 36U;
        public const uint ScrollContentBindingIndices = 37U;
        public const uint Ik3BindingIndices = 38U;
        public const uint Ik2BindingIndices = 39U;
        public const uint BlendTransformBindingIndices = 40U;
        public const uint BoneBindingIndices = 41U;
        public const uint RenderPassBindingIndices = 42U;
        public const uint CameraNodeBindingIndices = 43U;
        public const uint ViewNodeBindingIndices = 44U;
        public const uint PointLightBindingIndices = 45U;
        public const uint DirectionLightBindingIndices = 46U;
        public const uint BlendPositionBindingIndices = 47U;
        public const uint MagneticPointBindingIndices = 48U;
        public const uint SpineActionBindingIndices = 49U;
    }
}
