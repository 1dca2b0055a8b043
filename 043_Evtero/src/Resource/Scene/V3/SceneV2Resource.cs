/*
 * Holds the data of a loaded scene as plain public fields with no logic. Apart from node types and
 * the string table, each category is a pair: an UnsafeArray<int> of indices declared directly
 * above the array of records it goes with. Records of the *Data types sit in UnsafeArray, and the
 * rest sit in managed arrays.
 */
using Evtero.Graphics.States;
using Evtero.Utils;
using Evtero.Resource.Package;

namespace Evtero.Resource.Scene.V3
{
    public class SceneV2Resource
    {
        /// <summary>
        /// Node types and strings are the only arrays without an index array.
        /// </summary>
        public NodeTypeResource[] NodeTypes;
        public string[] Strings;

        public UnsafeArray<int> NodesIndices;
        public NodeResource[] Nodes;

        public UnsafeArray<int> OutputsIndices;
        public TextureOutputResource[] Outputs;

        public UnsafeArray<int> ActionIndices;
        public ActionResource[] Actions;

        public UnsafeArray<int> ConnectionIndices;
        /// <summary>
        /// Connections between actions keep their own index array, separate from ActionIndices.
        /// </summary>
        public UnsafeArray<ActionConnectionData> Connections;

        public UnsafeArray<int> StatesIndices;
        public StateResource[] States;

        public UnsafeArray<int> RulesIndices;
        public RuleResource[] Rules;

        public UnsafeArray<int> StateBindingsIndices;
        public UnsafeArray<StateBindingData> StateBindings;

        public UnsafeArray<int> OnEnterConnectionIndices;
        public UnsafeArray<OnEnterConnectionData> OnEnterConnections;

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
        /// Blend, sampler, rasterizer, stencil and projection bindings all use GpuStateBindingData,
        /// each with a separate index array, so the entries of one state kind stay in their own
        /// array.
        /// </summary>
        public UnsafeArray<GpuStateBindingData> BlendStateBindingResources;

        public UnsafeArray<int> EffectIndices;
        public EffectResource[] EffectResources;

        public UnsafeArray<int> ParentModelBindingIndices;
        public UnsafeArray<ParentModelBindingData> ParentModelBindingResources;

        /// <summary>
        /// This and every later index field is initialized from
        /// StaticSingleton&lt;UnsafeArray&lt;int&gt;&gt;.Instance, so reading it gives that
        /// instance rather than null when the field is never assigned; the index fields above have
        /// no initializer and stay null in that case.
        /// </summary>
        public UnsafeArray<int> SamplerIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public SamplerDescription[] SamplerDescriptions;

        public UnsafeArray<int> SamplerBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<GpuStateBindingData> SamplerStateBindingResources;

        public UnsafeArray<int> RasterizerIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public RasterizerContextDescription[] RasterizerContextDescriptions;

        public UnsafeArray<int> RasterizerBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<GpuStateBindingData> RasterizerStateBindingResources;

        public UnsafeArray<int> StencilIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public DepthStencilDescription[] DepthStencilDescriptions;

        public UnsafeArray<int> StencilBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<GpuStateBindingData> StencilStateBindingResources;

        public UnsafeArray<int> ProjectionIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public ProjectionDescription[] ProjectionDescriptions;

        public UnsafeArray<int> ProjectionBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<GpuStateBindingData> ProjectionStateBindingResources;

        /// <summary>
        /// Layout element, layout content and text editor bindings each have their own record type
        /// instead of GpuStateBindingData.
        /// </summary>
        public UnsafeArray<int> LayoutElementBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<LayoutElementBindingData> LayoutElementBindingResources;

        public UnsafeArray<int> LayoutContentBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<LayoutContentBindingData> LayoutContentBindingResources;

        public UnsafeArray<int> TextEditorBindingIndices = StaticSingleton<UnsafeArray<int>>.Instance;
        public UnsafeArray<TextEditorBindingData> TextEditorBindingResources;
    }
}
