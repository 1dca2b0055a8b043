/*
 * Turns a deserialized SceneV2Resource into a live scene graph and returns its root SceneObject.
 * The resource stores each kind of object in a flat array reached through a parallel index array,
 * and it records references between objects as integer positions. The builder first creates nodes,
 * actions, states, rules, transitions and GPU state objects, then walks each binding table to
 * attach them to nodes and to each other. Action connections reach node members through a per-type
 * reflection cache built from static property and method maps keyed by node type id. Signal
 * translators run last, once every state and rule exists.
 */
namespace Evtero.Scene.V2.Builders.V3
{
    using System;
    using System.Diagnostics;
    using System.Reflection;

    using Evtero;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Content;
    using Evtero.Dev;
    using Evtero.Events;
    using Evtero.Fsm;
    using Evtero.Glyph;
    using Evtero.Graphics;
    using Evtero.Graphics.States;
    using Evtero.Layouts;
    using Evtero.Resource.Package;
    using Evtero.Resource.Scene.V3;
    using Evtero.Rules;
    using Evtero.Scene.Builders.V3;
    using Evtero.Scene.Outputs;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Layout;
    using Evtero.Scene.V2.Outputs;
    using Evtero.Scene.V2.Widgets;
    using Evtero.Utils;

    /// <summary>
    /// Holds one NodeBuilder and one EffectBuilder for the lifetime of the instance, plus a
    /// reflection cache that each BuildScene call refills. The static maps and the translator table
    /// below are shared by all instances.
    /// </summary>
    public sealed class SceneBuilder
    {
        /// <summary>
        /// Size of every table keyed by node type id: PropertyMaps, MethodMaps and _reflectInfos. A
        /// NodeTypeResource.Type of 108 or more indexes past these arrays and throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int NodeTypeCount = 108;

        private readonly Game _game;
        private readonly NodeBuilder _nodeBuilder;

        private readonly EffectBuilder _effectBuilder;

        /// <summary>
        /// Reflection info per node type id, filled by ConstructReflectInfoCache and read by the
        /// node builder and ConnectActions. It is not cleared between scenes, so entries from an
        /// earlier BuildScene call remain for type ids the new resource does not list.
        /// </summary>
        private readonly NodeReflectInfo[] _reflectInfos = new NodeReflectInfo[NodeTypeCount];

        /// <summary>
        /// The content manager goes only to the NodeBuilder, and effects are built through the
        /// render support's effect factory.
        /// </summary>
        public SceneBuilder(Game game, IContentManager manager)
        {
            _game = game;
            _nodeBuilder = new NodeBuilder(game, manager);

            _effectBuilder = new EffectBuilder(game.RenderSupport.EffectFactory);
        }

        /// <summary>
        /// Casts the root returned by BuildScene. A root that is not a T raises
        /// InvalidCastException after the whole scene has already been built.
        /// </summary>
        public T BuildScene<T>(SceneV2Resource sceneV2Resource) where T : SceneObject
        {
            return (T)BuildScene(sceneV2Resource);
        }


        /// <summary>
        /// The order of the phases matters. The reflection cache must exist before BuildNodes
        /// receives it, transitions need the built states and rules, and the GPU state arrays must
        /// exist before the Bind passes index into them. ConnectOnTransition also needs the
        /// transition array, whose positions match TransitionIndices. Node positions in all binding
        /// data are positions in nodeBuilderResult.Nodes, which are mapped to resources through
        /// NodesIndices.
        /// </summary>
        public SceneObject BuildScene(SceneV2Resource sceneV2Resource)
        {
            ConstructReflectInfoCache(sceneV2Resource.NodeTypes);

            var nodeBuilderResult = _nodeBuilder.BuildNodes(
                _reflectInfos,
                sceneV2Resource.NodesIndices,
                sceneV2Resource.Nodes);
            var actionBuilderResult = ActionBuilder.BuildActions(
                sceneV2Resource.ActionIndices,
                sceneV2Resource.Actions);
            var stateBuilderResult = StateBuilder.BuildStates(
                sceneV2Resource.StatesIndices,
                sceneV2Resource.States);
            var ruleBuilderResult = RuleBuilder.BuildRules(
                sceneV2Resource.RulesIndices,
                sceneV2Resource.Rules);

            var transitions = BuildTransitions(
                stateBuilderResult.States,
                ruleBuilderResult.Rules,
                sceneV2Resource.TransitionIndices,
                sceneV2Resource.Transitions);

            var blendStates = BuildBlendStates(
                sceneV2Resource.BlendIndices,
                sceneV2Resource.BlendDescriptions);
            var samplerStates = BuildSamplerStates(
                sceneV2Resource.SamplerIndices,
                sceneV2Resource.SamplerDescriptions);
            var rasterizerStates = BuildRasterizerContexts(
                sceneV2Resource.RasterizerIndices,
                sceneV2Resource.RasterizerContextDescriptions);
            var depthStencilStates = BuildStencilStates(
                sceneV2Resource.StencilIndices,
                sceneV2Resource.DepthStencilDescriptions);
            var projectionStates = BuildProjectionStates(
                sceneV2Resource.ProjectionIndices,
                sceneV2Resource.ProjectionDescriptions);

            BindBlendStates(
                nodeBuilderResult.Nodes,
                blendStates,
                sceneV2Resource.BlendBindingIndices,
                sceneV2Resource.BlendStateBindingResources);
            BindSamplerStates(
                nodeBuilderResult.Nodes,
                samplerStates,
                sceneV2Resource.SamplerBindingIndices,
                sceneV2Resource.SamplerStateBindingResources);
            BindRasterizerContexts(
                nodeBuilderResult.Nodes,
                rasterizerStates,
                sceneV2Resource.RasterizerBindingIndices,
                sceneV2Resource.RasterizerStateBindingResources);
            BindStencilStates(
                nodeBuilderResult.Nodes,
                depthStencilStates,
                sceneV2Resource.StencilBindingIndices,
                sceneV2Resource.StencilStateBindingResources);
            BindProjectionStates(
                nodeBuilderResult.Nodes,
                projectionStates,
                sceneV2Resource.ProjectionBindingIndices,
                sceneV2Resource.ProjectionStateBindingResources);

            BindEffects(
                nodeBuilderResult.Nodes,
                sceneV2Resource.EffectIndices,
                sceneV2Resource.EffectResources);

            BindParentModel(
                nodeBuilderResult.Nodes,
                sceneV2Resource.ParentModelBindingIndices,
                sceneV2Resource.ParentModelBindingResources);
            BindStates(
                nodeBuilderResult.Nodes,
                stateBuilderResult.States,
                sceneV2Resource.StateBindingsIndices,
                sceneV2Resource.StateBindings);
            BindActions(
                nodeBuilderResult.Nodes,
                actionBuilderResult.Actions,
                sceneV2Resource.Strings,
                sceneV2Resource.ActionBindingIndices,
                sceneV2Resource.ActionBindings);

            // Runs before BindLayoutElementsToLayoutGroup, so each element already holds its
            // content when AddElement receives it.
            BindLayoutContentToLayoutElement(
                nodeBuilderResult.Nodes,
                sceneV2Resource.LayoutContentBindingIndices,
                sceneV2Resource.LayoutContentBindingResources);
            BindLayoutElementsToLayoutGroup(
                nodeBuilderResult.Nodes,
                sceneV2Resource.LayoutElementBindingIndices,
                sceneV2Resource.LayoutElementBindingResources);
            BindTextViewCursorToTextEditorNode(
                nodeBuilderResult.Nodes,
                sceneV2Resource.TextEditorBindingIndices,
                sceneV2Resource.TextEditorBindingResources);

            // Uses the reflection cache filled at the start of this method to reach node
            // properties and methods.
            ConnectActions(sceneV2Resource,
                nodeBuilderResult.Nodes,
                actionBuilderResult);

            ConnectOutputs(
                nodeBuilderResult.Nodes,
                sceneV2Resource.OutputsIndices,
                sceneV2Resource.Outputs);

            ConnectOnEnter(
                stateBuilderResult.States,
                actionBuilderResult.Actions,
                sceneV2Resource.OnEnterConnectionIndices,
                sceneV2Resource.OnEnterConnections);
            ConnectOnTransition(
                transitions,
                actionBuilderResult.Actions,
                sceneV2Resource.OnTransitionConnectionIndices,
                sceneV2Resource.OnTransitionConnections);

            // Signal translators run twice: first with nodes as signal sources, then with states
            // as sources. In both passes the listeners are states and the rule contexts are set on
            // the built rules.
            TranslateSignals(
                nodeBuilderResult.Nodes,
                stateBuilderResult.States,
                ruleBuilderResult.Rules,
                sceneV2Resource.NodeSignalTranslatorIndices,
                sceneV2Resource.NodeSignalTranslators);
            TranslateSignals(
                stateBuilderResult.States,
                stateBuilderResult.States,
                ruleBuilderResult.Rules,
                sceneV2Resource.StateSignalTranslatorIndices,
                sceneV2Resource.StateSignalTranslators);

            // The states, rules, transitions and GPU state arrays are locals of this call and are
            // not kept in any field of the builder.
            return nodeBuilderResult.Root;
        }

        [ConditionalAttribute("PROFILE")]
        private void CollectActionDescriptions(SceneV2Resource sceneV2Resource, SceneObject[] nodes, ActionBuilderResult actionBuilderResult)
        {
            for (int i = 0; i < sceneV2Resource.ConnectionIndices.Length; i++)
            {
                int binIdx = sceneV2Resource.ConnectionIndices[i];
                ActionConnectionData connectionData = sceneV2Resource.Connections[binIdx];

                SceneObject node = nodes[connectionData.NodeIndex];
                NodeResource nodeResource = sceneV2Resource.Nodes[sceneV2Resource.NodesIndices[connectionData.NodeIndex]];
                AbstractIntervalAction action = actionBuilderResult.Actions[connectionData.ActionIndex];
                ActionResource actionResource = sceneV2Resource.Actions[sceneV2Resource.ActionIndices[connectionData.ActionIndex]];

                switch (actionResource.ActionType)
                {
                    case ActionType.AbstractProperty:
                        {
                            PropertyTypeResource propertyType = nodeResource.NodeType.PropertyTypes[(int)connectionData.MemberIndex];
                        }
                        break;
                    case ActionType.Field:
                        {
                            PropertyTypeResource propertyType = nodeResource.NodeType.PropertyTypes[(int)connectionData.MemberIndex];
                        }
                        break;
                    case ActionType.Interval:
                        {
                            string pName = nodeResource.NodeType.PropertyTypes[(int)connectionData.MemberIndex].Name;
                            object startValue = action.GetType().GetRuntimeField("StartValue").GetValue(action);
                            object endValue = action.GetType().GetRuntimeField("EndValue").GetValue(action);

                            string.Format("{0}.{1}={2}" + "  -->  " + "{3}", node.Id ?? "[]", pName, startValue, endValue);
                        }
                        break;
                    case ActionType.Loop:
                        {
                            RepeatInterval rAction = (RepeatInterval)action;
                        }
                        break;
                    case ActionType.Method:
                        {
                            MethodTypeResource methodType = nodeResource.NodeType.MethodTypes[(int)connectionData.MemberIndex];
                            string.Join(", ", ((MethodActionResource)actionResource).Parameters);
                        }
                        break;
                    case ActionType.Sequence:
                        break;
                    case ActionType.Parallel:
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Action type {0} is not supported", actionResource.ActionType));
                }
            }
        }

        /// <summary>
        /// For each node type listed in the resource, resolves the named properties and methods to
        /// holders from the static maps. Resource order is kept, so a member index from the
        /// resource selects the matching holder. A missing map or a missing member is logged and
        /// leaves a null holder, and building continues. The holder arrays are always sized to the
        /// resource counts. Example: a type with property names [X, Y] whose map knows only X gets
        /// PropertyHolder = [holderX, null] and one error log.
        /// </summary>
        private void ConstructReflectInfoCache(NodeTypeResource[] nodeTypeResources)
        {
            for (int i = 0; i < nodeTypeResources.Length; i++)
            {
                NodeTypeResource nodeType = nodeTypeResources[i];

                PropertyTypeResource[] propertyTypeResources = nodeType.PropertyTypes;
                MethodTypeResource[] methodTypeResources = nodeType.MethodTypes;

                NodeReflectInfo nodeReflectInfo = new NodeReflectInfo
                {
                    MethodHolder = new IMethodHolder[methodTypeResources.Length],
                    PropertyHolder = new IPropertyHolder[propertyTypeResources.Length],
                };

                // The maps are consulted only when the type declares members, so a type with no
                // properties never needs an entry in PropertyMaps.
                if (propertyTypeResources.Length > 0)
                {
                    // Only the type ids assigned in GetPropertyMaps have a map. Any other id
                    // yields null, which takes the logging branch and leaves every property holder
                    // null.
                    PropertyMap propertyMap = PropertyMaps[nodeType.Type];
                    if (propertyMap != null)
                    {
                        for (int j = 0; j < propertyTypeResources.Length; j++)
                        {
                            IPropertyHolder propertyHolder = propertyMap.GetPropertyHolder(propertyTypeResources[j].Name);

                            nodeReflectInfo.PropertyHolder[j] = propertyHolder;

                            if (propertyHolder == null)
                            {
                                Log.Error("Property {0} not found for {1}",
                                    propertyTypeResources[j].Name,
                                    nodeType.Type);
                            }
                        }
                    }
                    else
                    {
                        Log.Error("PropertyMap not found for {0}",
                            nodeType.Type);
                    }
                }

                if (methodTypeResources.Length > 0)
                {
                    // MethodMaps is much sparser than PropertyMaps. A type id not assigned in
                    // GetMethodMaps reaches the logging branch whenever that type lists methods.
                    MethodMap methodMap = MethodMaps[nodeType.Type];
                    if (methodMap != null)
                    {
                        for (int j = 0; j < methodTypeResources.Length; j++)
                        {
                            IMethodHolder method = methodMap.GetMethodHolder(methodTypeResources[j].Name);

                            nodeReflectInfo.MethodHolder[j] = method;

                            if (method == null)
                            {
                                Log.Error("Method {0} not found for {1}",
                                    methodTypeResources[j].Name,
                                    nodeType.Type);
                            }
                        }
                    }
                    else
                    {
                        Log.Error("MethodMap not found for {0}",
                            nodeType.Type);
                    }
                }

                // Replaces any cache entry for this type id, including one left by an earlier
                // scene.
                _reflectInfos[nodeType.Type] = nodeReflectInfo;
            }
        }


        /// <summary>
        /// Wires the named signals of each source object to state listeners and to rules. For each
        /// translator entry, the source is taken from sources by SourceIndex. Every target rule
        /// receives the source and signal name as its context, and the target states are collected
        /// as listeners for one registration. T only fixes the array type, and the source is passed
        /// on as object.
        /// </summary>
        private void TranslateSignals<T>(
            T[] sources,
            AbstractState[] states,
            IRule[] rules,
            UnsafeArray<int> signalIndices,
            SignalEventTranslatorResource[] resources)
        {
            for (int i = 0; i < (int)signalIndices.Length; i++)
            {
                SignalEventTranslatorResource res = resources[signalIndices[i]];
                object translationSource = sources[(int)res.SourceIndex];

                UnsafeArray<int> targetRules = res.TargetRules;
                for (int j = 0; j < targetRules.Length; j++)
                {
                    // Every rule a translator targets must be a SignalRule; any other rule type
                    // throws InvalidCastException.
                    SignalRule rule = (SignalRule)rules[targetRules[j]];
                    rule.SetContext(translationSource, res.SignalName);
                }

                UnsafeArray<int> targetStates = res.TargetStates;
                IEventListener[] eventListeners = new IEventListener[targetStates.Length];
                for (int j = 0; j < targetStates.Length; j++)
                {
                    // Target states are listened to as BaseState, so each of them must derive from
                    // it.
                    eventListeners[j] = (BaseState)states[targetStates[j]];
                }

                UnsafeArray<int> parameterTypes = res.ParameterTypes;
                // An empty parameter list uses the untyped registration. Otherwise the first
                // parameter type code picks a typed registration from TranslatorFunc, and any
                // further codes are not read.
                if (parameterTypes.Length == 0)
                {
                    SignalEventTranslator.Register(translationSource, res.SignalName, eventListeners);
                }
                else
                {
                    // Codes 0, 1 and 7 select the bool, int and string registrations. The other
                    // slots up to 13 are null, and codes of 14 or more fall outside the table.
                    TranslatorFunc[parameterTypes[0]](translationSource, res.SignalName, eventListeners);
                }
            }
        }

        /// <summary>
        /// Each entry sets a node's ParentTransformModel to the TransformModel of another node.
        /// Both nodes already exist because all nodes are built before any binding pass.
        /// </summary>
        private void BindParentModel(
            SceneObject[] nodes,
            UnsafeArray<int> bindIndices,
            UnsafeArray<ParentModelBindingData> resources)
        {
            for (int i = 0; i < (int)bindIndices.Length; i++)
            {
                ParentModelBindingData bindResource = resources[bindIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.ParentTransformModel = nodes[bindResource.ParentModelNodeIndex].TransformModel;
            }
        }


        /// <summary>
        /// Assigns each bound node its state machine, which must be a BaseState. A second binding
        /// for the same node replaces the first.
        /// </summary>
        private void BindStates(
            SceneObject[] nodes,
            AbstractState[] states,
            UnsafeArray<int> bindIndices,
            UnsafeArray<StateBindingData> resources)
        {
            for (int i = 0; i < (int)bindIndices.Length; i++)
            {
                StateBindingData bindResource = resources[bindIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.StateMachine = (BaseState)states[bindResource.StateIndex];
            }
        }


        /// <summary>
        /// Registers each action on its node under a name taken from the resource's string table
        /// through NameIndex. ActionIndex is a position in the built action array.
        /// </summary>
        private void BindActions(
            SceneObject[] nodes,
            AbstractIntervalAction[] actions,
            string[] strings,
            UnsafeArray<int> bindIndices,
            UnsafeArray<ActionBindingData> resources)
        {
            for (int i = 0; i < (int)bindIndices.Length; i++)
            {
                ActionBindingData bindResource = resources[bindIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.Actions.Add(strings[bindResource.NameIndex], actions[bindResource.ActionIndex]);
            }
        }


        /// <summary>
        /// Sets the action a state runs on entry. A later entry for the same state overwrites an
        /// earlier one.
        /// </summary>
        private void ConnectOnEnter(
            AbstractState[] states,
            AbstractIntervalAction[] actions,
            UnsafeArray<int> connectIndices,
            UnsafeArray<OnEnterConnectionData> resources)
        {
            for (int i = 0; i < (int)connectIndices.Length; i++)
            {
                OnEnterConnectionData connectResource = resources[connectIndices[i]];

                AbstractState state = states[connectResource.StateIndex];

                state.EnterAction = actions[connectResource.ActionIndex];
            }
        }


        /// <summary>
        /// TransitionIndex is a position in the array returned by BuildTransitions, which follows
        /// the order of TransitionIndices. A later entry for the same transition overwrites its
        /// action.
        /// </summary>
        private void ConnectOnTransition(
            AbstractTransition[] transitions,
            AbstractIntervalAction[] actions,
            UnsafeArray<int> connectIndices,
            UnsafeArray<OnTransitionConnectionData> resources)
        {
            for (int i = 0; i < (int)connectIndices.Length; i++)
            {
                OnTransitionConnectionData connectResource = resources[connectIndices[i]];

                AbstractTransition transition = transitions[connectResource.TransitionIndex];

                transition.Action = actions[connectResource.ActionIndex];
            }
        }


        /// <summary>
        /// Creates one RuleTransition per entry, guarded by its rule and targeting its target
        /// state, and registers it on the source state, which must be a BaseState. Result position
        /// i matches TransitionIndices position i. Transitions are only allowed between states with
        /// the same parent. If the parents differ, an ArgumentException stops the build, and
        /// transitions created for earlier entries stay attached to their source states. Two states
        /// whose ParentState is null both count as siblings, because null equals null.
        /// </summary>
        private AbstractTransition[] BuildTransitions(AbstractState[] states, IRule[] rules, UnsafeArray<int> transitionIndices, UnsafeArray<TransitionData> resources)
        {
            AbstractTransition[] transitions = new AbstractTransition[transitionIndices.Length];
            for (int i = 0; i < (int)transitionIndices.Length; i++)
            {
                TransitionData resource = resources[transitionIndices[i]];

                IRule             rule = rules[resource.RuleIndex];
                AbstractState sourceState = states[resource.SourceStateIndex];
                AbstractState targetState = states[resource.TargetStateIndex];

                if (sourceState.ParentState == targetState.ParentState)
                {
                    RuleTransition transition = new RuleTransition(targetState, null)
                    {
                        Rule = rule
                    };
                    transitions[i] = transition;
                    ((BaseState)sourceState).AddTransition(transition);
                }
                else
                {
                    throw new ArgumentException("source and target state parent not equal");
                }
            }

            return transitions;
        }


        /// <summary>
        /// For each connection, the action's connector binds the built action to one member of the
        /// built node. The node's type is found through the NodeResource at
        /// NodesIndices[NodeIndex], and its cached NodeReflectInfo is passed by reference.
        /// MemberIndex is the position of the member in that type's property or method list, the
        /// same order as the holder arrays filled by ConstructReflectInfoCache.
        /// </summary>
        private void ConnectActions(SceneV2Resource sceneV2Resource, SceneObject[] nodes, ActionBuilderResult action)
        {
            UnsafeArray<int> connectionIndices = sceneV2Resource.ConnectionIndices;
            UnsafeArray<ActionConnectionData> connectionResources = sceneV2Resource.Connections;
            UnsafeArray<int> nodesIndices = sceneV2Resource.NodesIndices;
            NodeResource[] nodeResources = sceneV2Resource.Nodes;
            for (int i = 0; i < (int)connectionIndices.Length; i++)
            {
                ActionConnectionData connectResource = connectionResources[connectionIndices[i]];

                IConnector connector = action.Connectors[connectResource.ActionIndex];
                NodeResource nodeResource = nodeResources[nodesIndices[connectResource.NodeIndex]];
                NodeReflectInfo reflectInfo = _reflectInfos[nodeResource.NodeType.Type];

                connector.Connect(
                    action.Actions[connectResource.ActionIndex],
                    nodes[connectResource.NodeIndex],
                    ref reflectInfo,
                    (uint)connectResource.MemberIndex);
            }
        }


        /// <summary>
        /// Routes the texture produced by a renderer node to one or more consumer nodes. The source
        /// is the ITextureSource component of the target renderer node. Each TextureReady event
        /// forwards the texture to the output.
        /// </summary>
        private void ConnectOutputs(
            SceneObject[] nodes,
            UnsafeArray<int> outputsIndices,
            TextureOutputResource[] outputResources)
        {
            for (int i = 0; i < (int)outputsIndices.Length; i++)
            {
                TextureOutputResource outputResource = outputResources[outputsIndices[i]];

                // The target renderer node must carry an ITextureSource component, since the
                // result is dereferenced when subscribing below.
                ITextureSource textureSource = nodes[outputResource.TargetRendererNodeIndex].GetComponent<ITextureSource>();

                IOutput<Texture2D> output;
                // A single output type is used directly; two or more are wrapped so one event
                // feeds them all. Example: OutputTypes of length 3 creates three outputs for
                // OutputNodeIndices[0], [1] and [2] inside one OutputGroup.
                if (outputResource.OutputTypes.Length > 1)
                {
                    IOutput<Texture2D>[] outputs;
                    outputs = new IOutput<Texture2D>[outputResource.OutputTypes.Length];  

                    for (int j = 0; j < outputResource.OutputTypes.Length; j++)
                    {
                        outputs[j] = CreateTextureOutput(nodes, outputResource, j);
                    }

                    output = new OutputGroup<Texture2D>(outputs);
                }
                else
                {
                    output = CreateTextureOutput(nodes, outputResource, 0);
                }

                // output is declared inside the loop body, so each handler captures the output
                // built in its own iteration rather than the last one.
                textureSource.TextureReady += t => output.SetData(t);
            }
        }

        /// <summary>
        /// OutputTypes and OutputNodeIndices are parallel arrays: position outputIndex gives both
        /// the kind of output and the node it writes to. The node is cast to the class that kind
        /// requires, so a mismatched node throws InvalidCastException. A type code with no case
        /// returns null.
        /// </summary>
        private static IOutput<Texture2D> CreateTextureOutput(SceneObject[] nodes, TextureOutputResource resource, int outputIndex)
        {
            IOutput<Texture2D> output = null;
            int type = resource.OutputTypes[outputIndex];
            SceneObject node = nodes[resource.OutputNodeIndices[outputIndex]];
            switch (type)
            {
                case TextureOutputType.TextureRenderer:
                    output = new TextureRendererSceneObjectOutput((TextureRendererSceneObject)node);
                    break;
                case TextureOutputType.Mask:
                    output = new MaskModelSceneObjectOutput((MaskModelSceneObject)node);
                    break;
                case TextureOutputType.Mesh:
                    output = new MeshSceneObjectOutput((AbstractMeshRendererSceneObject)node);
                    break;
                case TextureOutputType.SkinnedMesh:
                    output = new SkinnedMeshSceneObjectOutput((AbstractSkinnedMeshRendererSceneObject)node);
                    break;
                case TextureOutputType.Blur:
                    output = new BlurSceneObjectOutput((Blur2SceneObject)node);
                    break;
                case TextureOutputType.Glow:
                    output = new GlowSceneObjectOutput((Glow2SceneObject)node);
                    break;
                case TextureOutputType.QuadMesh:
                    output = new QuadMeshSceneObjectOutput((QuadMeshRendererSceneObject)node);
                    break;
            }

            return output;
        }


        /// <summary>
        /// Position i of the result comes from descriptions[blendIndices[i]], obtained through the
        /// blend state manager's GetResource rather than constructed here. Example: blendIndices
        /// {2, 0} yields the state for descriptions[2] followed by the state for descriptions[0].
        /// </summary>
        public BlendState[] BuildBlendStates(
            UnsafeArray<int> blendIndices,
            BlendDescription[] descriptions)
        {
            BlendState[] states = new BlendState[blendIndices.Length];

            for (int i = 0; i < (int)blendIndices.Length; i++)
            {
                states[i] = _game.RenderSupport.BlendStatesManager.GetResource(descriptions[blendIndices[i]]); ;
            }

            return states;
        }


        /// <summary>
        /// Same indexing as BuildBlendStates, with each state obtained from the sampler state
        /// manager.
        /// </summary>
        public SamplerState[] BuildSamplerStates(
            UnsafeArray<int> samplerIndices,
            SamplerDescription[] descriptions)
        {
            SamplerState[] states = new SamplerState[samplerIndices.Length];

            for (int i = 0; i < (int)samplerIndices.Length; i++)
            {
                states[i] = _game.RenderSupport.SamplerStatesManager.GetResource(descriptions[samplerIndices[i]]); ;
            }

            return states;
        }


        /// <summary>
        /// Unlike the other GPU states, each entry gets a new RasterizerContext. The manager
        /// supplies a state chosen only by the viewport-enable and scissor-enable flags, while the
        /// scissor rectangle and viewport are stored on the context itself. Two entries with the
        /// same flags therefore differ only in the rectangles held by their contexts.
        /// </summary>
        public RasterizerContext[] BuildRasterizerContexts(
            UnsafeArray<int> rasterizerIndices,
            RasterizerContextDescription[] descriptions)
        {
            RasterizerContext[] contexts = new RasterizerContext[rasterizerIndices.Length];

            for (int i = 0; i < (int)rasterizerIndices.Length; i++)
            {
                RasterizerContextDescription desc = descriptions[rasterizerIndices[i]];

                contexts[i] = new RasterizerContext(
                    _game.RenderSupport.RasterizerStatesManager.GetState(
                    desc.ViewPortEnable,
                    desc.ScissorTestEnable));

                contexts[i].Scissor = desc.Scissor;
                contexts[i].ViewPort = desc.ViewPort;
            }

            return contexts;
        }


        /// <summary>
        /// Same indexing as BuildBlendStates, with each state obtained from the depth-stencil state
        /// manager.
        /// </summary>
        public DepthStencilState[] BuildStencilStates(
            UnsafeArray<int> stencilIndices,
            DepthStencilDescription[] descriptions)
        {
            DepthStencilState[] states = new DepthStencilState[stencilIndices.Length];
            for (int i = 0; i < (int)stencilIndices.Length; i++)
            {
                states[i] = _game.RenderSupport.DepthStencilStatesManager.GetResource(descriptions[stencilIndices[i]]);
            }

            return states;
        }


        /// <summary>
        /// Projection states are constructed directly from their descriptions, one new object per
        /// entry, with no manager involved.
        /// </summary>
        public ProjectionState[] BuildProjectionStates(
            UnsafeArray<int> projectionIndices,
            ProjectionDescription[] descriptions)
        {
            ProjectionState[] states = new ProjectionState[projectionIndices.Length];

            for (int i = 0; i < (int)projectionIndices.Length; i++)
            {
                states[i] = new ProjectionState(descriptions[projectionIndices[i]]);
            }

            return states;
        }


        /// <summary>
        /// StateIndex is a position in the array returned by BuildBlendStates, not in the
        /// description array. Each entry replaces the node's current blend state, so the last
        /// binding for a node wins.
        /// </summary>
        public void BindBlendStates(
            SceneObject[] nodes,
            BlendState[] states,
            UnsafeArray<int> blendBindingIndices,
            UnsafeArray<GpuStateBindingData> resources)
        {
            for (int i = 0; i < (int)blendBindingIndices.Length; i++)
            {
                GpuStateBindingData bindResource = resources[blendBindingIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.RenderStates.BlendState = states[bindResource.StateIndex];
            }
        }


        /// <summary>
        /// StateIndex refers to the array from BuildSamplerStates, and each entry replaces the
        /// node's sampler state.
        /// </summary>
        public void BindSamplerStates(
            SceneObject[] nodes,
            SamplerState[] states,
            UnsafeArray<int> samplerBindingIndices,
            UnsafeArray<GpuStateBindingData> resources)
        {
            for (int i = 0; i < (int)samplerBindingIndices.Length; i++)
            {
                GpuStateBindingData bindResource = resources[samplerBindingIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.RenderStates.SamplerState = states[bindResource.StateIndex];
            }
        }


        /// <summary>
        /// StateIndex refers to the array from BuildRasterizerContexts. A context is a separate
        /// object per built entry, so nodes bound to the same index share that context.
        /// </summary>
        public void BindRasterizerContexts(
            SceneObject[] nodes,
            RasterizerContext[] contexts,
            UnsafeArray<int> rasterizerBindingIndices,
            UnsafeArray<GpuStateBindingData> resources)
        {
            for (int i = 0; i < (int)rasterizerBindingIndices.Length; i++)
            {
                GpuStateBindingData bindResource = resources[rasterizerBindingIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.RenderStates.RasterizerContext = contexts[bindResource.StateIndex];
            }
        }


        /// <summary>
        /// StateIndex refers to the array from BuildStencilStates, and each entry replaces the
        /// node's depth-stencil state.
        /// </summary>
        public void BindStencilStates(
            SceneObject[] nodes,
            DepthStencilState[] states,
            UnsafeArray<int> stencilBindingIndices,
            UnsafeArray<GpuStateBindingData> resources)
        {
            for (int i = 0; i < (int)stencilBindingIndices.Length; i++)
            {
                GpuStateBindingData bindResource = resources[stencilBindingIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.RenderStates.DepthStencilState = states[bindResource.StateIndex];
            }
        }


        /// <summary>
        /// StateIndex refers to the array from BuildProjectionStates. Nodes bound to the same index
        /// share one ProjectionState object.
        /// </summary>
        public void BindProjectionStates(
            SceneObject[] nodes,
            ProjectionState[] states,
            UnsafeArray<int> projectionBindingIndices,
            UnsafeArray<GpuStateBindingData> resources)
        {
            for (int i = 0; i < (int)projectionBindingIndices.Length; i++)
            {
                GpuStateBindingData bindResource = resources[projectionBindingIndices[i]];

                SceneObject node = nodes[bindResource.NodeIndex];

                node.RenderStates.ProjectionState = states[bindResource.StateIndex];
            }
        }



        /// <summary>
        /// Each effect resource builds a new effect through the EffectBuilder from its Effects data
        /// and sets it as the node's render effect. Unlike the other render states, effects are not
        /// built ahead of time, so two nodes never receive the same effect object from this loop.
        /// </summary>
        public void BindEffects(
            SceneObject[] nodes,
            UnsafeArray<int> effectIndices,
            EffectResource[] resources)
        {
            for (int i = 0; i < (int)effectIndices.Length; i++)
            {
                EffectResource effectResource = resources[effectIndices[i]];
                SceneObject node = nodes[effectResource.NodeIndex];

                node.RenderStates.Effect = _effectBuilder.BuildEffect(effectResource.Effects);
            }
        }



        /// <summary>
        /// Adds the layout element of one node to the layout group of another. The group node must
        /// be an AbstractLayoutGroupSceneObject and the element node an ILayoutElementHolder, or
        /// the cast throws. AddElement is called once per entry, in index-array order.
        /// </summary>
        public void BindLayoutElementsToLayoutGroup(
            SceneObject[] nodes,
            UnsafeArray<int> layoutElementBindingIndices,
            UnsafeArray<LayoutElementBindingData> resources)
        {
            for (int i = 0; i < (int)layoutElementBindingIndices.Length; i++)
            {
                LayoutElementBindingData bindResource = resources[layoutElementBindingIndices[i]];

                AbstractLayoutGroupSceneObject layoutGroupObj = (AbstractLayoutGroupSceneObject)nodes[bindResource.LayoutGroupNodeIndex];
                ILayoutElementHolder layoutElement = (ILayoutElementHolder)nodes[bindResource.LayoutElementNodeIndex];

                layoutGroupObj.AbstractLayoutGroup.AddElement(layoutElement.LayoutElementInterface);
            }
        }


        /// <summary>
        /// Gives a layout element node its content node. The element node must implement
        /// ILayoutElementContentHolder, while the content can be any built node.
        /// </summary>
        public void BindLayoutContentToLayoutElement(
            SceneObject[] nodes,
            UnsafeArray<int> layoutContentBindingIndices,
            UnsafeArray<LayoutContentBindingData> resources)
        {
            for (int i = 0; i < (int)layoutContentBindingIndices.Length; i++)
            {
                LayoutContentBindingData bindResource = resources[layoutContentBindingIndices[i]];

                ILayoutElementContentHolder elementObj = (ILayoutElementContentHolder)nodes[bindResource.LayoutElementNodeIndex];

                elementObj.SetContent(nodes[bindResource.LayoutContentNodeIndex]);
            }
        }


        /// <summary>
        /// Attaches view and cursor nodes to text editor nodes. TextView pairs a TextLineEditor
        /// with a TextRendererSceneObject, and MultilineView pairs a TextBlockEditor with a
        /// MultilineTextRendererSceneObject. Any other view type is skipped without error.
        /// </summary>
        public void BindTextViewCursorToTextEditorNode(
            SceneObject[] nodes,
            UnsafeArray<int> textEditorBindingIndices,
            UnsafeArray<TextEditorBindingData> resources)
        {
            for (int i = 0; i < (int)textEditorBindingIndices.Length; i++)
            {
                TextEditorBindingData bindResource = resources[textEditorBindingIndices[i]];

                switch (bindResource.TextViewType)
                {
                    case TextEditorViewType.TextView:
                        {
                            TextLineEditor node = (TextLineEditor)nodes[bindResource.TextEditorNodeIndex];

                            node.View = (TextRendererSceneObject)nodes[bindResource.TextViewNodeIndex];
                            node.Cursor = CreateCursor(bindResource, nodes);
                        }
                        break;
                    case TextEditorViewType.MultilineView:
                        {
                            TextBlockEditor node = (TextBlockEditor)nodes[bindResource.TextEditorNodeIndex];

                            node.View = (MultilineTextRendererSceneObject)nodes[bindResource.TextViewNodeIndex];
                            node.Cursor = CreateCursor(bindResource, nodes);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a SceneCursor wrapping the cursor view node only when CursorType is NodeCursor.
        /// For every other cursor type the editor's Cursor is set to null.
        /// </summary>
        private ICursor<SceneObject> CreateCursor(TextEditorBindingData resource, SceneObject[] nodes)
        {
            if (resource.CursorType == (uint)TextEditorCursorType.NodeCursor)
            {
                return new SceneCursor(nodes[resource.CursorViewNodeIndex]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Static readonly fields are initialized in declaration order before the class is first
        /// used, so these tables exist before any SceneBuilder builds a scene.
        /// </summary>
        private static readonly Action<object, string, IEventListener[]>[] TranslatorFunc = GetTranslatorsFunc();
        private static readonly PropertyMap[] PropertyMaps = GetPropertyMaps();
        private static readonly MethodMap[] MethodMaps = GetMethodMaps();

        /// <summary>
        /// Position in this array is the parameter type code read in TranslateSignals. There are 14
        /// slots, and only 0, 1 and 7 hold a registration.
        /// </summary>
        private static Action<object, string, IEventListener[]>[] GetTranslatorsFunc()
        {
            return new Action<object, string, IEventListener[]>[]
            {
                SignalEventTranslator.Register<bool>,
                SignalEventTranslator.Register<int>,
                null,
                null,
                null,
                null,
                null,
                SignalEventTranslator.Register<string>,
                null,
                null,
                null,
                null,
                null,
                null,
            };
        }
        /// <summary>
        /// The index is the node type id compared with NodeTypeResource.Type. Several ids share one
        /// map: 16 and 49 both use SceneObject.PropertyMap, and 33 and 34 use AbstractButton's. Ids
        /// not assigned stay null, which ConstructReflectInfoCache logs when such a type lists
        /// properties.
        /// </summary>
        private static PropertyMap[] GetPropertyMaps()
        {
            PropertyMap[] maps = new PropertyMap[NodeTypeCount];
            maps[16] = SceneObject.PropertyMap;
            maps[1] = SoundSceneObject.PropertyMap;
            maps[2] = StreamingSceneObject.PropertyMap;
            maps[12] = MultilineBitmapTextSceneObject.PropertyMap;
            maps[13] = MultilineTtfTextSceneObject.PropertyMap;
            maps[5] = SpriteSceneObject.PropertyMap;
            maps[6] = TileSceneObject.PropertyMap;
            maps[7] = NinePatchSceneObject.PropertyMap;
            maps[9] = VideoSpriteSceneObject.PropertyMap;
            maps[14] = ParticleSceneObject.PropertyMap;
            maps[90] = Particle2SceneObject.PropertyMap;
            maps[18] = ScreenSceneObject.PropertyMap;
            maps[8] = TextureRendererSceneObject.PropertyMap;
            maps[10] = BitmapTextSceneObject.PropertyMap;
            maps[11] = TtfTextSceneObject.PropertyMap;
            maps[28] = RenderTargetSceneObject.PropertyMap;
            maps[25] = MaskTextureSceneObject.PropertyMap;
            maps[43] = MultiMaskTextureSceneObject.PropertyMap;
            maps[33] = Evtero.Scene.V2.Widgets.AbstractButton.PropertyMap;
            maps[34] = Evtero.Scene.V2.Widgets.AbstractButton.PropertyMap;
            maps[35] = Evtero.Scene.V2.Widgets.TtfTextEdit.PropertyMap;
            maps[36] = Evtero.Scene.V2.Widgets.BitmapTextEdit.PropertyMap;
            maps[38] = Evtero.Scene.V2.Widgets.ProgressBar.PropertyMap;
            maps[30] = GlowSceneObject.PropertyMap;
            maps[29] = BlurSceneObject.PropertyMap;
            maps[51] = Glow2SceneObject.PropertyMap;
            maps[50] = Blur2SceneObject.PropertyMap;
            maps[3] = TexturedMeshSceneObject.PropertyMap;
            maps[41] = LayeredBitmap2TextSceneObject.PropertyMap;
            maps[42] = LayeredBitmap3TextSceneObject.PropertyMap;
            maps[44] = Evtero.Scene.V2.Layout.LinearLayoutGroupSceneObject.PropertyMap;
            maps[53] = Evtero.Scene.V2.Layout.LayoutGroupSceneObject.PropertyMap;
            maps[45] = Evtero.Scene.V2.Layout.LayoutElementSceneObject<Evtero.Scene.V2.Layout.SpriteLayoutElement>.PropertyMap;
            maps[46] = Evtero.Scene.V2.Layout.LayoutElementSceneObject<Evtero.Scene.V2.Layout.TextLayoutElement>.PropertyMap;
            maps[59] = Evtero.Scene.V2.Layout.TextBlockLayoutElementSceneObject.PropertyMap;
            maps[47] = Evtero.Scene.V2.Layout.SetBoundsLayoutElementSceneObject.PropertyMap;
            maps[48] = Evtero.Scene.V2.Layout.BoundsLayoutElementSceneObject.PropertyMap;
            maps[52] = MeshSceneObject.PropertyMap;
            maps[54] = RasterizerSceneObject.PropertyMap;
            maps[58] = VertexColorModelSceneObject.PropertyMap;
            maps[63] = Evtero.Scene.V2.Layout.RasterizerLayoutElementSceneObject.PropertyMap;
            maps[65] = Evtero.Scene.V2.Widgets.AbstractTextEditor<VisualLineCursor, GlyphLineProvider>.PropertyMap;
            maps[66] = Evtero.Scene.V2.Widgets.AbstractTextEditor<VisualBlockCursor, GlyphBlockProvider>.PropertyMap;
            maps[67] = MultilineBitmapTextSceneObject.PropertyMap;
            maps[68] = MultilineTtfTextSceneObject.PropertyMap;
            maps[49] = SceneObject.PropertyMap;
            maps[87] = ProjectionSizeSceneObject.PropertyMap;
            maps[79] = TimeScaleModelSceneObject.PropertyMap;
            maps[4] = SkinnerSceneObject.PropertyMap;
            maps[62] = TexturedSkinnerSceneObject.PropertyMap;
            maps[83] = QuadMeshSceneObject.PropertyMap;
            maps[84] = TexturedQuadMeshSceneObject.PropertyMap;
            maps[104] = ScreenAlignmentSceneObject.PropertyMap;
            maps[69] = AbstractAlignmentSceneObject.PropertyMap;
            return maps;
        }
        /// <summary>
        /// Ten ids have method maps. Ids 1 and 2 share SoundPlayerSceneObject's map, and ids 33 to
        /// 36 use SceneObject's. Every other id is null, so a type with methods under such an id is
        /// logged and keeps null method holders.
        /// </summary>
        private static MethodMap[] GetMethodMaps()
        {
            MethodMap[] maps = new MethodMap[NodeTypeCount];
            maps[16] = SceneObject.MethodMap;
            maps[1] = SoundPlayerSceneObject.MethodMap;
            maps[2] = SoundPlayerSceneObject.MethodMap;
            maps[14] = ParticleSceneObject.MethodMap;
            maps[90] = Particle2RendererSceneObject.MethodMap;
            maps[33] = SceneObject.MethodMap;
            maps[34] = SceneObject.MethodMap;
            maps[35] = SceneObject.MethodMap;
            maps[36] = SceneObject.MethodMap;
            maps[28] = RenderTargetSceneObject.MethodMap;
            return maps;
        }
    }
}
