/*
 * Builds a live scene from a SceneV3Resource and returns its root node. Helper builders first
 * create the nodes, actions, states and rules. This class then creates transitions, GPU render
 * states and image hit testers, and wires everything together through a fixed series of binding
 * and connection passes. Nearly every pass walks an index table, takes a ref to the resource entry
 * it names, and assigns references between objects found by position in the built arrays. The
 * _reflectInfos cache is refilled at the start of each build and read later by NodeBuilder and
 * ConnectActions, so the build order in BuildScene matters.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Dev;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Input;
using Evtero.Layouts;
using Evtero.Models;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Rules;
using Evtero.Scene.Builders.V3;
using Evtero.Scene.Components;
using Evtero.Scene.HitTester;
using Evtero.Scene.Outputs;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Outputs;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace Evtero.Scene.V3.Builders.V3
{
	public sealed class SceneBuilder
	{
		/// <summary>
		/// Built once when the class is first used. It is indexed by the code of a signal's first
		/// parameter type: code 0 registers bool, 1 registers int and 7 registers string, and the
		/// other slots of the 15 hold null.
		/// </summary>
		private static readonly Action<object, string, IEventListener[]>[] TranslatorFunc = GetTranslatorsFunc();

		/// <summary>
		/// Supplies RenderSupport, whose managers produce the blend, sampler, rasterizer and
		/// depth-stencil states and whose EffectFactory feeds _effectBuilder.
		/// </summary>
		private readonly Game _game;

		/// <summary>
		/// Passed to NodeBuilder and to every ImageHitTester, so the image hit testers load through
		/// the same content manager as the nodes.
		/// </summary>
		private readonly IContentManager _manager;

		private readonly NodeBuilder _nodeBuilder;

		private readonly EffectBuilder _effectBuilder;

		/// <summary>
		/// Indexed by node type id, not by node position. The array lives as long as the builder,
		/// so each BuildScene overwrites only the entries for the types named in that scene, and
		/// other entries keep what an earlier build stored.
		/// </summary>
		private readonly NodeReflectInfo[] _reflectInfos;

		/// <summary>
		/// These three hooks are optional and static, so one assignment affects every SceneBuilder.
		/// Each is invoked only when it is non-null, after all node, state and layout bindings and
		/// before actions are connected. The physics hook starts as PhysicsWorldBuilder.Bind.
		/// </summary>
		public static Action<GameComponent[], PhysicsWorldResource> PhysicsWorldBuilder = global::Evtero.Scene.V3.Builders.V3.PhysicsWorldBuilder.Bind;

		public static Action<GameComponent[], SceneV3Resource> Node3DBinder;

		public static Action<GameComponent[], AbstractIntervalAction[], SceneV3Resource> SpineActionBinder;

		/// <summary>
		/// Each SceneBuilder owns one NodeBuilder and one EffectBuilder, both created here from the
		/// same game and content manager.
		/// </summary>
		public SceneBuilder(Game game, IContentManager manager)
		{
			_game = game;
			_manager = manager;
			_nodeBuilder = new NodeBuilder(game, manager);
			_effectBuilder = new EffectBuilder(game.RenderSupport.EffectFactory);
			// Sized to the number of default property maps, so every node type id a scene uses
			// must be below this length.
			_reflectInfos = new NodeReflectInfo[NodeFunctions.DefaultFunctions.PropertyMaps.Length];
		}

		private static Action<object, string, IEventListener[]>[] GetTranslatorsFunc()
		{
			return new Action<object, string, IEventListener[]>[15]
			{
				(Action<object, string, IEventListener[]>)SignalEventTranslator.Register<bool>,
				(Action<object, string, IEventListener[]>)SignalEventTranslator.Register<int>,
				null,
				null,
				null,
				null,
				null,
				(Action<object, string, IEventListener[]>)SignalEventTranslator.Register<string>,
				null,
				null,
				null,
				null,
				null,
				null,
				null
			};
		}

		/// <summary>
		/// Order matters. Nodes come first because every pass indexes them, and states and rules
		/// come before the transitions that join them. Hit testers are built before actions are
		/// bound to them. The optional hooks see every node binding, and actions are connected only
		/// after those hooks run. A casting failure in any pass throws and leaves the scene partly
		/// wired.
		/// </summary>
		public T BuildScene<T>(SceneV3Resource sceneV3Resource) where T : GameComponent
		{
			// Must run before BuildNodes and ConnectActions, which both read the holders cached
			// here.
			ConstructReflectInfoCache(sceneV3Resource.NodeTypes);
			NodeBuilderResult nodeBuilderResult = _nodeBuilder.BuildNodes(_reflectInfos, sceneV3Resource.NodesIndices, sceneV3Resource.Nodes);
			ActionBuilderResult actionBuilderResult = ActionBuilder.BuildActions(sceneV3Resource.ActionIndices, sceneV3Resource.Actions);
			StateBuilderResult stateBuilderResult = StateBuilder.BuildStates(sceneV3Resource.StatesIndices, sceneV3Resource.States);
			RuleBuilderResult ruleBuilderResult = RuleBuilder.BuildRules(sceneV3Resource.RulesIndices, sceneV3Resource.Rules);
			GameComponent[] nodes = nodeBuilderResult.Nodes;
			AbstractTransition[] transitions = BuildTransitions(stateBuilderResult.States, ruleBuilderResult.Rules, sceneV3Resource.TransitionIndices, sceneV3Resource.Transitions);
			BlendState[] blendStates = BuildBlendStates(sceneV3Resource.BlendIndices, sceneV3Resource.BlendDescriptions);
			SamplerState[] samplerStates = BuildSamplerStates(sceneV3Resource.SamplerIndices, sceneV3Resource.SamplerDescriptions);
			RasterizerContext[] rasterizerContexts = BuildRasterizerContexts(sceneV3Resource.RasterizerIndices, sceneV3Resource.RasterizerContextDescriptions);
			DepthStencilState[] stencilStates = BuildStencilStates(sceneV3Resource.StencilIndices, sceneV3Resource.StencilDescriptions);
			ProjectionState[] projectionStates = BuildProjectionStates(sceneV3Resource.ProjectionIndices, sceneV3Resource.ProjectionDescriptions);
			// Creates the hit testers and attaches them to their widget nodes right away.
			// BindImageHitTester later hands them to actions by their position in this array.
			ImageHitTester[] hitTesters = BuildImageHitTester(nodes, sceneV3Resource);
			BindBlendStates(nodes, blendStates, sceneV3Resource.BlendBindingIndices, sceneV3Resource.BlendStateBindingResources);
			BindSamplerStates(nodes, samplerStates, sceneV3Resource.SamplerBindingIndices, sceneV3Resource.SamplerStateBindingResources);
			BindRasterizerContexts(nodes, rasterizerContexts, sceneV3Resource.RasterizerBindingIndices, sceneV3Resource.RasterizerStateBindingResources);
			BindStencilStates(nodes, stencilStates, sceneV3Resource.StencilBindingIndices, sceneV3Resource.StencilStateBindingResources);
			BindProjectionStates(nodes, projectionStates, sceneV3Resource.ProjectionBindingIndices, sceneV3Resource.ProjectionStateBindingResources);
			BindEffects(nodes, sceneV3Resource.EffectIndices, sceneV3Resource.EffectResources);
			BindParentModel(nodes, sceneV3Resource.ParentModelBindingIndices, sceneV3Resource.ParentModelBindingResources);
			BindStates(nodes, stateBuilderResult.States, sceneV3Resource.StateBindingsIndices, sceneV3Resource.StateBindings);
			BindActions(nodes, actionBuilderResult.Actions, sceneV3Resource.Strings, sceneV3Resource.ActionBindingIndices, sceneV3Resource.ActionBindings);
			// Content is set on layout elements before those elements are added to their layout
			// groups on the next line.
			BindLayoutContentToLayoutElement(nodes, sceneV3Resource.LayoutContentBindingIndices, sceneV3Resource.LayoutContentBindingResources);
			BindLayoutElementsToLayoutGroup(nodes, sceneV3Resource.LayoutElementBindingIndices, sceneV3Resource.LayoutElementBindingResources);
			BindTransformsToLightMapNode(nodes, sceneV3Resource.LightMapNodeBindingIndices, sceneV3Resource.LightMapNodeBindingResources);
			BindTextViewCursorToTextEditorNode(nodes, sceneV3Resource.TextEditorBindingIndices, sceneV3Resource.TextEditorBindingResources);
			BindImageHitTester(actionBuilderResult.Actions, hitTesters, sceneV3Resource.ImageHitTesterBindingIndices, sceneV3Resource.ImageHitTesterBindingResources);
			BindScrollBars(nodes, sceneV3Resource.ScrollBarBindingIndices, sceneV3Resource.ScrollBarBindingResources);
			BindScrollContent(nodes, sceneV3Resource.ScrollContentBindingIndices, sceneV3Resource.ScrollContentBindingResources);
			BindIk2BoneNodes(nodes, sceneV3Resource.Ik2BindingIndices, sceneV3Resource.Ik2BindingResources);
			BindIk3BoneNodes(nodes, sceneV3Resource.Ik3BindingIndices, sceneV3Resource.Ik3BindingResources);
			BindBlendTransformNodes(nodes, sceneV3Resource.BlendTransformBindingIndices, sceneV3Resource.BlendTransformBindingResources);
			BindBoneNodes(nodes, sceneV3Resource.BoneBindingIndices, sceneV3Resource.BoneBindingResources);
			BindBlendPositionModel(nodes, sceneV3Resource.BlendPositionBindingIndices, sceneV3Resource.BlendPositionBindingResources);
			BindMagneticPointModel(nodes, sceneV3Resource.MagneticPointBindingIndices, sceneV3Resource.MagneticPointBindingResources);
			PhysicsWorldBuilder?.Invoke(nodes, sceneV3Resource.PhysicsWorldResource);
			Node3DBinder?.Invoke(nodes, sceneV3Resource);
			SpineActionBinder?.Invoke(nodes, actionBuilderResult.Actions, sceneV3Resource);
			ConnectActions(sceneV3Resource, nodes, actionBuilderResult);
			ConnectOutputs(nodes, sceneV3Resource.OutputsIndices, sceneV3Resource.Outputs);
			ConnectOnEntering(stateBuilderResult.States, actionBuilderResult.Actions, sceneV3Resource.OnEnteringConnectionIndices, sceneV3Resource.OnEnteringConnections);
			ConnectOnEnter(stateBuilderResult.States, actionBuilderResult.Actions, sceneV3Resource.OnEnterConnectionIndices, sceneV3Resource.OnEnterConnections);
			ConnectOnTransition(transitions, actionBuilderResult.Actions, sceneV3Resource.OnTransitionConnectionIndices, sceneV3Resource.OnTransitionConnections);
			// Signals raised by nodes are wired first, then the states themselves act as the
			// signal sources in the second pass.
			TranslateSignals(nodes, stateBuilderResult.States, ruleBuilderResult.Rules, sceneV3Resource.NodeSignalTranslatorIndices, sceneV3Resource.NodeSignalTranslators);
			TranslateSignals(stateBuilderResult.States, stateBuilderResult.States, ruleBuilderResult.Rules, sceneV3Resource.StateSignalTranslatorIndices, sceneV3Resource.StateSignalTranslators);
			// The cast through object lets any GameComponent type be requested, but it throws
			// InvalidCastException if the root is not a T.
			return (T)(object)nodeBuilderResult.Root;
		}

		public AbstractNode BuildScene(SceneV3Resource sceneV3Resource)
		{
			return BuildScene<AbstractNode>(sceneV3Resource);
		}

		/// <summary>
		/// Calls to this method are compiled only when the PROFILE symbol is defined. It walks the
		/// same action connections as ConnectActions and resolves each node, node resource, action
		/// and action resource. It then switches on the action type and throws
		/// NotSupportedException for types not listed.
		/// </summary>
		[Conditional("PROFILE")]
		private void CollectActionDescriptions(SceneV3Resource sceneResource, GameComponent[] nodes, ActionBuilderResult actionBuilderResult)
		{
			for (int i = 0; i < sceneResource.ConnectionIndices.Length; i++)
			{
				int index = (int)sceneResource.ConnectionIndices[i];
				ActionConnectionData actionConnectionData = sceneResource.Connections[index];
				GameComponent node = nodes[actionConnectionData.NodeIndex];
				// NodesIndices maps a node's scene position to its entry in Nodes. This is the
				// same double lookup ConnectActions uses to find a node's type.
				NodeResource nodeResource = sceneResource.Nodes[sceneResource.NodesIndices[actionConnectionData.NodeIndex]];
				AbstractIntervalAction action = actionBuilderResult.Actions[actionConnectionData.ActionIndex];
				ActionResource actionResource = sceneResource.Actions[sceneResource.ActionIndices[actionConnectionData.ActionIndex]];
				switch (actionResource.ActionType)
				{
				case 3:
					break;
				case 4:
					break;
				case 0:
				case 1:
					_ = nodeResource.NodeType.PropertyTypes[(int)actionConnectionData.MemberIndex];
					break;
				case 2:
				{
					string propertyName = nodeResource.NodeType.PropertyTypes[(int)actionConnectionData.MemberIndex].Name;
					FieldInfo startValueField = action.GetType().GetRuntimeField("StartValue");
					FieldInfo endValueField = action.GetType().GetRuntimeField("EndValue");
					// Action type 2 is read through reflection on public StartValue and EndValue
					// fields, giving text such as "id.prop=a  -->  b", with "[]" standing in for a
					// null node id.
					string.Format("{0}.{1}={2}  -->  {3}", node.Id ?? "[]", propertyName, startValueField.GetValue(action), endValueField.GetValue(action));
					break;
				}
				case 7:
					_ = (RepeatInterval)action;
					break;
				case 8:
					_ = nodeResource.NodeType.MethodTypes[(int)actionConnectionData.MemberIndex];
					string.Join(", ", ((MethodActionResource)actionResource).Parameters);
					break;
				default:
					throw new NotSupportedException($"Action type {actionResource.ActionType} is not supported");
				}
			}
		}

		/// <summary>
		/// Resolves each declared property and method name of a node type to a holder from the
		/// default maps. Each holder is stored at the same position as its name, so a connection's
		/// MemberIndex selects it directly. A missing map or name is logged, and the entry is left
		/// null instead of throwing. For example, properties [X, Y] where only X is mapped give
		/// PropertyHolder [holderX, null] and one logged error.
		/// </summary>
		private void ConstructReflectInfoCache(NodeTypeResource[] nodeTypeResources)
		{
			for (int i = 0; i < nodeTypeResources.Length; i++)
			{
				ref NodeTypeResource reference = ref nodeTypeResources[i];
				PropertyTypeResource[] propertyTypes = reference.PropertyTypes;
				MethodTypeResource[] methodTypes = reference.MethodTypes;
				NodeReflectInfo nodeReflectInfo = new NodeReflectInfo
				{
					MethodHolder = new IMethodHolder[methodTypes.Length],
					PropertyHolder = new IPropertyHolder[propertyTypes.Length]
				};
				// A type with no properties gets an empty holder array and no map lookup, so no
				// error is logged even if its type has no property map.
				if (propertyTypes.Length != 0)
				{
					PropertyMap propertyMap = NodeFunctions.DefaultFunctions.PropertyMaps[reference.Type];
					if (propertyMap != null)
					{
						for (int j = 0; j < propertyTypes.Length; j++)
						{
							IPropertyHolder propertyHolder = propertyMap.GetPropertyHolder(propertyTypes[j].Name);
							nodeReflectInfo.PropertyHolder[j] = propertyHolder;
							if (propertyHolder == null)
							{
								Log.Error("Property {0} not found for {1}", propertyTypes[j].Name, reference.Type);
							}
						}
					}
					else
					{
						Log.Error("PropertyMap not found for {0}", reference.Type);
					}
				}
				if (methodTypes.Length != 0)
				{
					MethodMap methodMap = NodeFunctions.DefaultFunctions.MethodMaps[reference.Type];
					if (methodMap != null)
					{
						for (int k = 0; k < methodTypes.Length; k++)
						{
							IMethodHolder methodHolder = methodMap.GetMethodHolder(methodTypes[k].Name);
							nodeReflectInfo.MethodHolder[k] = methodHolder;
							if (methodHolder == null)
							{
								Log.Error("Method {0} not found for {1}", methodTypes[k].Name, reference.Type);
							}
						}
					}
					else
					{
						Log.Error("MethodMap not found for {0}", reference.Type);
					}
				}
				// Stored even when a map was missing, so the slot always holds arrays of the
				// declared lengths. If two entries share a Type, the later one replaces the
				// earlier.
				_reflectInfos[reference.Type] = nodeReflectInfo;
			}
		}

		/// <summary>
		/// Generic so the same loop serves node sources and state sources. For each translator, it
		/// gives every target SignalRule the source object and signal name, then collects the
		/// target states as listeners. Finally it registers them with SignalEventTranslator,
		/// choosing the overload from the first parameter type code only. For example,
		/// ParameterTypes [1, 7] uses Register&lt;int&gt;.
		/// </summary>
		private void TranslateSignals<T>(T[] sources, AbstractState[] states, IRule[] rules, UnsafeArray<int> signalIndices, SignalEventTranslatorResource[] resources)
		{
			for (int i = 0; i < signalIndices.Length; i++)
			{
				ref SignalEventTranslatorResource reference = ref resources[signalIndices[i]];
				// T is unconstrained, so the source is converted to object before it is stored in
				// rules and registered.
				object source = (object)sources[reference.SourceIndex];
				UnsafeArray<int> targetRules = reference.TargetRules;
				for (int j = 0; j < targetRules.Length; j++)
				{
					((SignalRule)rules[targetRules[j]]).SetContext(source, reference.SignalName);
				}
				UnsafeArray<int> targetStates = reference.TargetStates;
				IEventListener[] eventListeners = new IEventListener[targetStates.Length];
				for (int k = 0; k < targetStates.Length; k++)
				{
					// Every target state must be a BaseState, or this cast throws.
					eventListeners[k] = (BaseState)states[targetStates[k]];
				}
				UnsafeArray<int> parameterTypes = reference.ParameterTypes;
				// A signal without parameters uses the non-generic Register instead of the
				// TranslatorFunc table.
				if (parameterTypes.Length == 0)
				{
					SignalEventTranslator.Register(source, reference.SignalName, eventListeners);
				}
				else
				{
					TranslatorFunc[parameterTypes[0]](source, reference.SignalName, eventListeners);
				}
			}
		}

		/// <summary>
		/// Makes the child node's parent transform model the TransformModel of another node named
		/// in the binding. Both nodes must be AbstractNodes.
		/// </summary>
		private void BindParentModel(GameComponent[] nodes, UnsafeArray<int> bindIndices, UnsafeArray<ParentModelBindingData> resources)
		{
			for (int i = 0; i < bindIndices.Length; i++)
			{
				ref ParentModelBindingData reference = ref resources[bindIndices[i]];
				((AbstractNode)nodes[reference.NodeIndex]).ParentTransformModel = ((AbstractNode)nodes[reference.ParentModelNodeIndex]).TransformModel;
			}
		}

		/// <summary>
		/// Gives the node the state at StateIndex as its state machine. A later binding for the
		/// same node replaces an earlier one.
		/// </summary>
		private void BindStates(GameComponent[] nodes, AbstractState[] states, UnsafeArray<int> bindIndices, UnsafeArray<StateBindingData> resources)
		{
			for (int i = 0; i < bindIndices.Length; i++)
			{
				ref StateBindingData reference = ref resources[bindIndices[i]];
				((IControlComponentHolder)nodes[reference.NodeIndex]).StateMachine = (BaseState)states[reference.StateIndex];
			}
		}

		/// <summary>
		/// Adds actions to the node's ActionsCollection under names taken from the scene's shared
		/// Strings table through NameIndex.
		/// </summary>
		private void BindActions(GameComponent[] nodes, AbstractIntervalAction[] actions, string[] strings, UnsafeArray<int> bindIndices, UnsafeArray<ActionBindingData> resources)
		{
			for (int i = 0; i < bindIndices.Length; i++)
			{
				ref ActionBindingData reference = ref resources[bindIndices[i]];
				((IControlComponentHolder)nodes[reference.NodeIndex]).ActionsCollection.Add(strings[reference.NameIndex], actions[reference.ActionIndex]);
			}
		}

		/// <summary>
		/// Each state holds one EnterAction, so a later connection to the same state replaces an
		/// earlier one. The entering variant below reads the same record shape and sets
		/// EnteringAction.
		/// </summary>
		private void ConnectOnEnter(AbstractState[] states, AbstractIntervalAction[] actions, UnsafeArray<int> connectIndices, UnsafeArray<OnEnterConnectionData> resources)
		{
			for (int i = 0; i < connectIndices.Length; i++)
			{
				ref OnEnterConnectionData reference = ref resources[connectIndices[i]];
				states[(int)reference.StateIndex].EnterAction = actions[(int)reference.ActionIndex];
			}
		}

		private void ConnectOnEntering(AbstractState[] states, AbstractIntervalAction[] actions, UnsafeArray<int> connectIndices, UnsafeArray<OnEnterConnectionData> resources)
		{
			for (int i = 0; i < connectIndices.Length; i++)
			{
				ref OnEnterConnectionData reference = ref resources[connectIndices[i]];
				states[(int)reference.StateIndex].EnteringAction = actions[(int)reference.ActionIndex];
			}
		}

		/// <summary>
		/// TransitionIndex refers to positions in the array returned by BuildTransitions, which
		/// follow the order of TransitionIndices and not the Transitions resource array.
		/// </summary>
		private void ConnectOnTransition(AbstractTransition[] transitions, AbstractIntervalAction[] actions, UnsafeArray<int> connectIndices, UnsafeArray<OnTransitionConnectionData> resources)
		{
			for (int i = 0; i < connectIndices.Length; i++)
			{
				ref OnTransitionConnectionData reference = ref resources[connectIndices[i]];
				transitions[(int)reference.TransitionIndex].Action = actions[(int)reference.ActionIndex];
			}
		}

		/// <summary>
		/// Creates one RuleTransition per entry, targeting the target state and guarded by the
		/// rule, and adds it to the source state. A pair of states with different parents throws
		/// ArgumentException. That aborts the build, and transitions added before it stay on their
		/// source states.
		/// </summary>
		private AbstractTransition[] BuildTransitions(AbstractState[] states, IRule[] rules, UnsafeArray<int> transitionIndices, UnsafeArray<TransitionData> resources)
		{
			AbstractTransition[] transitions = new AbstractTransition[transitionIndices.Length];
			for (int i = 0; i < transitionIndices.Length; i++)
			{
				ref TransitionData reference = ref resources[transitionIndices[i]];
				IRule rule = rules[(int)reference.RuleIndex];
				AbstractState sourceState = states[(int)reference.SourceStateIndex];
				AbstractState targetState = states[(int)reference.TargetStateIndex];
				// Two states with null parents compare equal, so top-level states count as
				// siblings here.
				if (sourceState.ParentState == targetState.ParentState)
				{
					RuleTransition ruleTransition = new RuleTransition(targetState, (BaseState)null)
					{
						Rule = rule
					};
					transitions[i] = ruleTransition;
					((BaseState)sourceState).AddTransition(ruleTransition);
					continue;
				}
				throw new ArgumentException("source and target state parent not equal");
			}
			return transitions;
		}

		/// <summary>
		/// For each connection, the connector built for the action links that action to one member
		/// of the node. The node's cached reflect info is found through NodesIndices, Nodes and
		/// NodeType.Type, and MemberIndex picks the property or method holder inside it.
		/// </summary>
		private void ConnectActions(SceneV3Resource sceneV3Resource, GameComponent[] nodes, ActionBuilderResult action)
		{
			UnsafeArray<int> connectionIndices = sceneV3Resource.ConnectionIndices;
			UnsafeArray<ActionConnectionData> connections = sceneV3Resource.Connections;
			UnsafeArray<int> nodesIndices = sceneV3Resource.NodesIndices;
			NodeResource[] nodeResources = sceneV3Resource.Nodes;
			for (int i = 0; i < connectionIndices.Length; i++)
			{
				ref ActionConnectionData reference = ref connections[connectionIndices[i]];
				IConnector connector = action.Connectors[(int)reference.ActionIndex];
				// Taken by ref so the connector reads the cache entry in place.
				ref NodeReflectInfo reflectInfo = ref _reflectInfos[nodeResources[nodesIndices[reference.NodeIndex]].NodeType.Type];
				connector.Connect(action.Actions[reference.ActionIndex], (IReflectComponent)nodes[reference.NodeIndex], ref reflectInfo, reference.MemberIndex);
			}
		}

		/// <summary>
		/// Subscribes to each render node's TextureReady event so every produced texture is pushed
		/// to its outputs. More than one output type is wrapped in an OutputGroup, and a single
		/// type is used directly.
		/// </summary>
		private void ConnectOutputs(GameComponent[] nodes, UnsafeArray<int> outputsIndices, TextureOutputResource[] outputResources)
		{
			for (int i = 0; i < outputsIndices.Length; i++)
			{
				ref TextureOutputResource reference = ref outputResources[outputsIndices[i]];
				ITextureSource textureSource = nodes[reference.TargetRendererNodeIndex].GetComponent<ITextureSource>();
				IOutput<Texture2D> output;
				if (reference.OutputTypes.Length > 1)
				{
					IOutput<Texture2D>[] textureOutputs = new IOutput<Texture2D>[reference.OutputTypes.Length];
					for (int j = 0; j < reference.OutputTypes.Length; j++)
					{
						textureOutputs[j] = CreateTextureOutput(nodes, reference, j);
					}
					output = new OutputGroup<Texture2D>(textureOutputs);
				}
				else
				{
					output = CreateTextureOutput(nodes, reference, 0);
				}
				// The output is created once at bind time. Because output is declared inside the
				// loop, each handler captures its own output rather than the last one built.
				textureSource.TextureReady += delegate(Texture2D t)
				{
					output.SetData(t);
				};
			}
		}

		/// <summary>
		/// OutputTypes and OutputNodeIndices are parallel arrays, and the type code picks both the
		/// wrapper and the cast applied to the node. For example, OutputTypes [2, 0] wraps
		/// OutputNodeIndices[0] as a BlurNode and OutputNodeIndices[1] as a TextureRendererNode.
		/// Codes outside 0 to 7 return null.
		/// </summary>
		private static IOutput<Texture2D> CreateTextureOutput(GameComponent[] nodes, TextureOutputResource resource, int outputIndex)
		{
			IOutput<Texture2D> result = null;
			int outputType = (int)resource.OutputTypes[outputIndex];
			GameComponent outputNode = nodes[resource.OutputNodeIndices[outputIndex]];
			switch (outputType)
			{
			case 0:
				result = new TextureRendererNodeOutput((TextureRendererNode)outputNode);
				break;
			case 1:
				result = new MaskModelNodeOutput((MaskModelNode)outputNode);
				break;
			case 2:
				result = new BlurOutput((BlurNode)outputNode);
				break;
			case 3:
				result = new GlowOutput((GlowNode)outputNode);
				break;
			case 4:
				result = new MeshOutput((AbstractMeshRendererNode)outputNode);
				break;
			case 5:
				result = new SkinnedMeshOutput((AbstractSkinnedMeshRendererNode)outputNode);
				break;
			case 6:
				result = new LightMapOutput((LightMapRendererNode)outputNode);
				break;
			case 7:
				result = new QuadMeshOutput((QuadMeshRendererNode)outputNode);
				break;
			}
			return result;
		}

		/// <summary>
		/// Results follow the order of the index table, which is what StateIndex in the blend
		/// bindings refers to. The sampler and stencil builders below obtain their states from
		/// their managers in the same way.
		/// </summary>
		public BlendState[] BuildBlendStates(UnsafeArray<int> blendIndices, BlendDescription[] descriptions)
		{
			BlendState[] blendStates = new BlendState[blendIndices.Length];
			for (int i = 0; i < blendIndices.Length; i++)
			{
				blendStates[i] = _game.RenderSupport.BlendStatesManager.GetResource(ref descriptions[blendIndices[i]]);
			}
			return blendStates;
		}

		public SamplerState[] BuildSamplerStates(UnsafeArray<int> samplerIndices, SamplerDescription[] descriptions)
		{
			SamplerState[] samplerStates = new SamplerState[samplerIndices.Length];
			for (int i = 0; i < samplerIndices.Length; i++)
			{
				samplerStates[i] = _game.RenderSupport.SamplerStatesManager.GetResource(ref descriptions[samplerIndices[i]]);
			}
			return samplerStates;
		}

		public RasterizerContext[] BuildRasterizerContexts(UnsafeArray<int> rasterizerIndices, RasterizerContextDescription[] descriptions)
		{
			RasterizerContext[] rasterizerContexts = new RasterizerContext[rasterizerIndices.Length];
			for (int i = 0; i < rasterizerIndices.Length; i++)
			{
				ref RasterizerContextDescription reference = ref descriptions[rasterizerIndices[i]];
				// The shared rasterizer state depends only on the viewport and scissor enable
				// flags, while each context keeps its own scissor and viewport rectangles. So two
				// descriptions with equal flags but different rectangles get distinct contexts
				// over the same state.
				rasterizerContexts[i] = new RasterizerContext(_game.RenderSupport.RasterizerStatesManager.GetState(reference.ViewPortEnable, reference.ScissorTestEnable))
				{
					Scissor = reference.Scissor,
					ViewPort = reference.ViewPort
				};
			}
			return rasterizerContexts;
		}

		public DepthStencilState[] BuildStencilStates(UnsafeArray<int> stencilIndices, DepthStencilDescription[] descriptions)
		{
			DepthStencilState[] stencilStates = new DepthStencilState[stencilIndices.Length];
			for (int i = 0; i < stencilIndices.Length; i++)
			{
				stencilStates[i] = _game.RenderSupport.DepthStencilStatesManager.GetResource(ref descriptions[stencilIndices[i]]);
			}
			return stencilStates;
		}

		public ProjectionState[] BuildProjectionStates(UnsafeArray<int> projectionIndices, ProjectionDescription[] descriptions)
		{
			ProjectionState[] projectionStates = new ProjectionState[projectionIndices.Length];
			for (int i = 0; i < projectionIndices.Length; i++)
			{
				// Projection states are constructed directly from their descriptions, with no
				// manager involved.
				projectionStates[i] = new ProjectionState(descriptions[projectionIndices[i]]);
			}
			return projectionStates;
		}

		/// <summary>
		/// The node must implement IRenderStatesComponentHolder. StateIndex is a position in the
		/// array built by BuildBlendStates, not in the description array. The four binders below
		/// follow the same rule for their own state kinds.
		/// </summary>
		public void BindBlendStates(GameComponent[] nodes, BlendState[] states, UnsafeArray<int> blendBindingIndices, UnsafeArray<GpuStateBindingData> resources)
		{
			for (int i = 0; i < blendBindingIndices.Length; i++)
			{
				ref GpuStateBindingData reference = ref resources[blendBindingIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.BlendState = states[reference.StateIndex];
			}
		}

		public void BindSamplerStates(GameComponent[] nodes, SamplerState[] states, UnsafeArray<int> samplerBindingIndices, UnsafeArray<GpuStateBindingData> resources)
		{
			for (int i = 0; i < samplerBindingIndices.Length; i++)
			{
				ref GpuStateBindingData reference = ref resources[samplerBindingIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.SamplerState = states[reference.StateIndex];
			}
		}

		public void BindRasterizerContexts(GameComponent[] nodes, RasterizerContext[] contexts, UnsafeArray<int> rasterizerBindingIndices, UnsafeArray<GpuStateBindingData> resources)
		{
			for (int i = 0; i < rasterizerBindingIndices.Length; i++)
			{
				ref GpuStateBindingData reference = ref resources[rasterizerBindingIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.RasterizerContext = contexts[reference.StateIndex];
			}
		}

		public void BindStencilStates(GameComponent[] nodes, DepthStencilState[] states, UnsafeArray<int> stencilBindingIndices, UnsafeArray<GpuStateBindingData> resources)
		{
			for (int i = 0; i < stencilBindingIndices.Length; i++)
			{
				ref GpuStateBindingData reference = ref resources[stencilBindingIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.DepthStencilState = states[reference.StateIndex];
			}
		}

		public void BindProjectionStates(GameComponent[] nodes, ProjectionState[] states, UnsafeArray<int> projectionBindingIndices, UnsafeArray<GpuStateBindingData> resources)
		{
			for (int i = 0; i < projectionBindingIndices.Length; i++)
			{
				ref GpuStateBindingData reference = ref resources[projectionBindingIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.ProjectionState = states[reference.StateIndex];
			}
		}

		/// <summary>
		/// A new effect is built from each EffectResource's Effects data and assigned to the node's
		/// render states.
		/// </summary>
		public void BindEffects(GameComponent[] nodes, UnsafeArray<int> effectIndices, EffectResource[] resources)
		{
			for (int i = 0; i < effectIndices.Length; i++)
			{
				ref EffectResource reference = ref resources[effectIndices[i]];
				((IRenderStatesComponentHolder)nodes[reference.NodeIndex]).RenderStatesComponent.Effect = _effectBuilder.BuildEffect(reference.Effects);
			}
		}

		/// <summary>
		/// Adds a layout element to a layout group, calling AddElement in the order of the binding
		/// index table. The group node must be an AbstractLayoutGroupNode, and the element node
		/// must implement ILayoutElementHolder.
		/// </summary>
		public void BindLayoutElementsToLayoutGroup(GameComponent[] nodes, UnsafeArray<int> layoutElementBindingIndices, UnsafeArray<LayoutElementBindingData> resources)
		{
			for (int i = 0; i < layoutElementBindingIndices.Length; i++)
			{
				ref LayoutElementBindingData reference = ref resources[layoutElementBindingIndices[i]];
				AbstractLayoutGroupNode layoutGroupNode = (AbstractLayoutGroupNode)nodes[reference.LayoutGroupNodeIndex];
				ILayoutElementHolder layoutElementHolder = (ILayoutElementHolder)nodes[reference.LayoutElementNodeIndex];
				layoutGroupNode.AbstractLayoutGroup.AddElement(layoutElementHolder.LayoutElementInterface);
			}
		}

		public void BindLayoutContentToLayoutElement(GameComponent[] nodes, UnsafeArray<int> layoutContentBindingIndices, UnsafeArray<LayoutContentBindingData> resources)
		{
			for (int i = 0; i < layoutContentBindingIndices.Length; i++)
			{
				ref LayoutContentBindingData reference = ref resources[layoutContentBindingIndices[i]];
				((ILayoutElementContentHolder)nodes[reference.LayoutElementNodeIndex]).SetContent((AbstractNode)nodes[reference.LayoutContentNodeIndex]);
			}
		}

		/// <summary>
		/// Gives the light map renderer the WorldTransform of two other nodes' transform models,
		/// one for the light and one for the light map render transform.
		/// </summary>
		public void BindTransformsToLightMapNode(GameComponent[] nodes, UnsafeArray<int> lightMapBindingIndices, UnsafeArray<LightMapNodeBindingData> resources)
		{
			for (int i = 0; i < lightMapBindingIndices.Length; i++)
			{
				ref LightMapNodeBindingData reference = ref resources[lightMapBindingIndices[i]];
				LightMapRendererNode lightMapRendererNode = (LightMapRendererNode)nodes[reference.LightMapNodeIndex];
				lightMapRendererNode.LightMapRenderer.LightTransform = ((AbstractNode)nodes[reference.LightTransformNodeIndex]).TransformModel.WorldTransform;
				lightMapRendererNode.LightMapRenderer.LightMapRenderTransform = ((AbstractNode)nodes[reference.LightMapRenderTransformNodeIndex]).TransformModel.WorldTransform;
			}
		}

		public void BindTextViewCursorToTextEditorNode(GameComponent[] nodes, UnsafeArray<int> textEditorBindingIndices, UnsafeArray<TextEditorBindingData> resources)
		{
			for (int i = 0; i < textEditorBindingIndices.Length; i++)
			{
				ref TextEditorBindingData reference = ref resources[textEditorBindingIndices[i]];
				// TextViewType 0 pairs a line editor with a TextRendererNode and 1 pairs a block
				// editor with a TextBlockRendererNode. Any other value leaves the entry unbound
				// without an error.
				switch (reference.TextViewType)
				{
				case 0:
				{
					TextLineEditorNode textLineEditorNode = (TextLineEditorNode)nodes[reference.TextEditorNodeIndex];
					textLineEditorNode.View = (TextRendererNode)nodes[reference.TextViewNodeIndex];
					textLineEditorNode.Cursor = CreateCursor(reference, nodes);
					break;
				}
				case 1:
				{
					TextBlockEditorNode textBlockEditorNode = (TextBlockEditorNode)nodes[reference.TextEditorNodeIndex];
					textBlockEditorNode.View = (TextBlockRendererNode)nodes[reference.TextViewNodeIndex];
					textBlockEditorNode.Cursor = CreateCursor(reference, nodes);
					break;
				}
				}
			}
		}

		/// <summary>
		/// CursorType 0 needs a DefaultCursorView node, while 1 wraps any AbstractNode as a
		/// SceneCursor. Other codes return null, and that null becomes the editor's cursor.
		/// </summary>
		private ICursor<AbstractNode> CreateCursor(TextEditorBindingData resource, GameComponent[] nodes)
		{
			switch (resource.CursorType)
			{
			case 0:
				return new DefaultCursor((DefaultCursorView)nodes[resource.CursorViewNodeIndex]);
			case 1:
				return new SceneCursor((AbstractNode)nodes[resource.CursorViewNodeIndex]);
			default:
				return null;
			}
		}

		/// <summary>
		/// Each hit tester names its image through the shared Strings table and follows the
		/// TransformModel of the transform node. It is attached immediately to the filter node,
		/// which must be a WidgetNode.
		/// </summary>
		public ImageHitTester[] BuildImageHitTester(GameComponent[] nodes, SceneV3Resource sceneV3Resource)
		{
			UnsafeArray<int> imageHitTesterIndices = sceneV3Resource.ImageHitTesterIndices;
			UnsafeArray<ImageHitTesterData> imageHitTesterResources = sceneV3Resource.ImageHitTesterResources;
			ImageHitTester[] imageHitTesters = new ImageHitTester[imageHitTesterIndices.Length];
			for (int i = 0; i < imageHitTesterIndices.Length; i++)
			{
				ref ImageHitTesterData reference = ref imageHitTesterResources[imageHitTesterIndices[i]];
				GameComponent transformNode = nodes[reference.TransformNodeIndex];
				GameComponent filterNode = nodes[reference.FilterNodeIndex];
				ImageHitTester imageHitTester = new ImageHitTester(_manager);
				imageHitTester.ImageName = sceneV3Resource.Strings[reference.ImageNameIndex];
				imageHitTester.TransformModel = ((AbstractNode)transformNode).TransformModel;
				// The narrowing cast keeps only the low eight bits in unchecked code. For example,
				// an Edge of 300 becomes 44.
				imageHitTester.Edge = (byte)reference.Edge;
				((WidgetNode)filterNode).AddHitTester(imageHitTester);
				imageHitTesters[i] = imageHitTester;
			}
			return imageHitTesters;
		}

		/// <summary>
		/// FilterIndex is a position in the array from BuildImageHitTester, not a node index, and
		/// each target action must be a HitTesterAction.
		/// </summary>
		public void BindImageHitTester(AbstractIntervalAction[] actions, ImageHitTester[] testers, UnsafeArray<int> bindingIndices, UnsafeArray<HitTesterBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref HitTesterBindingData reference = ref resources[bindingIndices[i]];
				((HitTesterAction)actions[reference.ActionIndex]).HitTester = testers[reference.FilterIndex];
			}
		}

		public void BindScrollBars(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<ScrollBarBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref ScrollBarBindingData reference = ref resources[bindingIndices[i]];
				// A negative index means the scroll area has no bar on that axis. For example, H =
				// -1 and V = 5 sets only the vertical bar.
				if (reference.HScrollBarNodeIndex > -1)
				{
					((ScrollAreaNode)nodes[reference.ScrollAreaNodeIndex]).HorizontalBar = (AbstractScrollNode)nodes[reference.HScrollBarNodeIndex];
				}
				if (reference.VScrollBarNodeIndex > -1)
				{
					((ScrollAreaNode)nodes[reference.ScrollAreaNodeIndex]).VerticalBar = (AbstractScrollNode)nodes[reference.VScrollBarNodeIndex];
				}
			}
		}

		public void BindScrollContent(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<ScrollContentBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				// Several entries for the same scroll area call AddContent once each, in
				// index-table order.
				ref ScrollContentBindingData reference = ref resources[bindingIndices[i]];
				((ScrollAreaNode)nodes[reference.ScrollAreaNodeIndex]).AddContent((AbstractNode)nodes[reference.ContentNodeIndex]);
			}
		}

		/// <summary>
		/// Links the IK solver to three nodes' transform models: the target and bones 2 and 3.
		/// BuildScene runs the two-bone binder below first, and that one sets only the target and
		/// bone 2.
		/// </summary>
		public void BindIk3BoneNodes(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<InverseKinematic3BindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref InverseKinematic3BindingData reference = ref resources[bindingIndices[i]];
				((InverseKinematic3Node)nodes[reference.IkNodeIndex]).InverseKinematic.Target = ((AbstractNode)nodes[reference.TargetIndex]).TransformModel;
				((InverseKinematic3Node)nodes[reference.IkNodeIndex]).InverseKinematic.Bone2 = ((AbstractNode)nodes[reference.Bone2Index]).TransformModel;
				((InverseKinematic3Node)nodes[reference.IkNodeIndex]).InverseKinematic.Bone3 = ((AbstractNode)nodes[reference.Bone3Index]).TransformModel;
			}
		}

		public void BindIk2BoneNodes(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<InverseKinematic2BindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref InverseKinematic2BindingData reference = ref resources[bindingIndices[i]];
				((InverseKinematic2Node)nodes[reference.IkNodeIndex]).InverseKinematic.Target = ((AbstractNode)nodes[reference.TargetIndex]).TransformModel;
				((InverseKinematic2Node)nodes[reference.IkNodeIndex]).InverseKinematic.Bone2 = ((AbstractNode)nodes[reference.Bone2Index]).TransformModel;
			}
		}

		public void BindBlendTransformNodes(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<BlendTransformBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				// The blend node's BlendTransform follows the TransformModel of the target node.
				ref BlendTransformBindingData reference = ref resources[bindingIndices[i]];
				((BlendTransformNode)nodes[reference.BlendNodeIndex]).BlendTransform.Target = ((AbstractNode)nodes[reference.TargetIndex]).TransformModel;
			}
		}

		public void BindBoneNodes(GameComponent[] nodes, UnsafeArray<int> bindingIndices, BoneBindingResource[] resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref BoneBindingResource reference = ref resources[bindingIndices[i]];
				// Bone models keep the order of BoneNodeIndices, so position j in the array is
				// bone j for the skinned mesh. Each entry builds a new array, so a later entry for
				// the same skinner replaces an earlier one.
				TransformModel[] boneModels = new TransformModel[reference.BoneNodeIndices.Length];
				for (int j = 0; j < reference.BoneNodeIndices.Length; j++)
				{
					boneModels[j] = ((AbstractNode)nodes[(int)reference.BoneNodeIndices[j]]).TransformModel;
				}
				((AbstractSkinnedMeshRendererNode)nodes[reference.SkinnerNodeIndex]).BoneModels = boneModels;
			}
		}

		public void BindBlendPositionModel(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<BlendPositionBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				// The particle node uses the TransformModel of another node as its blend position
				// model. The magnetic point binder below does the same for MagneticPointModel.
				ref BlendPositionBindingData reference = ref resources[bindingIndices[i]];
				((ParticleRendererNode)nodes[reference.ParticleNodeIndex]).BlendPositionModel = ((AbstractNode)nodes[reference.BlendPositionModelIndex]).TransformModel;
			}
		}

		public void BindMagneticPointModel(GameComponent[] nodes, UnsafeArray<int> bindingIndices, UnsafeArray<MagneticPointBindingData> resources)
		{
			for (int i = 0; i < bindingIndices.Length; i++)
			{
				ref MagneticPointBindingData reference = ref resources[bindingIndices[i]];
				((ParticleRendererNode)nodes[reference.ParticleNodeIndex]).MagneticPointModel = ((AbstractNode)nodes[reference.MagneticPointModelIndex]).TransformModel;
			}
		}
	}
}
