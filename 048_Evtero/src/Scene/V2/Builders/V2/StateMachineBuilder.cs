/*
 * Turns a state machine resource into a runtime tree of states and transitions for a scene object.
 * A build runs in two passes. First, states are created recursively through builder functions
 * chosen by resource type, and each state resource that has transitions is recorded. Then
 * transitions are built, once every state exists, so their targets can be resolved. The fields
 * _rootScene, _stateResources and _statesWithTransitions are set at the start of BuildStateMachine
 * and cleared at its end, and _eventHash is reset there. The tree-action functions registered with
 * the ActionBuilder read _rootScene, so they only find targets during a build.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Rules;
using Evtero.Utils;

namespace Evtero.Scene.V2.Builders.V2
{
    public class StateMachineBuilder
    {
        /// <summary>
        /// Passed to Type2Generic.Process with the runtime types of the action parameters to create
        /// the rule of each action transition.
        /// </summary>
        private readonly SignalRuleCreator _signalRuleCreator = new SignalRuleCreator();
        /// <summary>
        /// Passed to Type2Generic.Process with the event delegate's parameter types to subscribe to
        /// a source's event.
        /// </summary>
        private readonly SignalEventSubscriber _signalEventSubscriber = new SignalEventSubscriber();

        /// <summary>
        /// Reset at the start of each build, so an event of a given source is subscribed to only
        /// once per machine even when several transitions of that machine listen to it.
        /// </summary>
        private readonly HashSet<EventKey> _eventHash; // hash has already subscribed events

        /// <summary>
        /// Maps the exact runtime type of a state resource to the function that builds it;
        /// resources of any other type are skipped by BuildChildState.
        /// </summary>
        private readonly Dictionary<Type, Func<SceneObject, AbstractStateResource, BaseState, AbstractState>>
            _buildStateFuncs;

        /// <summary>
        /// Maps a transition resource type to a builder that returns one or more transitions;
        /// unregistered types add no transitions.
        /// </summary>
        private readonly Dictionary<Type, Func<BaseState, AbstractTransitionResource, BaseState, SceneObject, AbstractTransition[]>>
            _buildTransitionFuncs;

        private readonly ActionBuilder _actionBuilder;

        private SceneObject _rootScene;

        /// <summary>
        /// Links each state resource to the runtime state built from it, so the transition pass can
        /// find each source state.
        /// </summary>
        private Dictionary<AbstractStateResource, AbstractState> _stateResources;
        /// <summary>
        /// State resources with at least one transition, in creation order, to be processed by the
        /// second pass.
        /// </summary>
        private List<AbstractStateResource> _statesWithTransitions;


        public StateMachineBuilder(ActionBuilder actionBuilder)
        {
            _actionBuilder = actionBuilder;
            // Makes OnEnter and transition actions given as a string or a TreeActionResource go
            // through the two tree-action builders below.
            _actionBuilder.RegisterFunction(typeof(string), BuildTreeActionByName);
            _actionBuilder.RegisterFunction(typeof(TreeActionResource), BuildTreeAction);

            // EventComparer decides when two keys (action name plus source) count as the same
            // subscription.
            _eventHash = new HashSet<EventKey>(new EventComparer());

            _buildStateFuncs = new Dictionary<Type, Func<SceneObject, AbstractStateResource, BaseState, AbstractState>>();
            _buildStateFuncs.Add(typeof(StateResource), BuildState);
            _buildStateFuncs.Add(typeof(FinalStateResource), BuildFinalState);

            _buildTransitionFuncs = new Dictionary<Type, Func<BaseState, AbstractTransitionResource, BaseState, SceneObject, AbstractTransition[]>>();
            _buildTransitionFuncs.Add(typeof(IdEventTransitionResource), BuildIdEventTransition);
            _buildTransitionFuncs.Add(typeof(ActionTransitionResource), BuildActionTransition);
        }

        AbstractIntervalAction BuildTreeActionByName(object resource, SceneObject go, ActionsResource ar)
        {
            var actionName = resource as string;
            var actions = new List<AbstractIntervalAction>();
            // Collects the named action of the given object and merges the collected list into a
            // single action.
            BuildersHelper.CollectSingleAction(go, actionName, actions);
            return BuildersHelper.MakeActionFromList(actions);
        }

        AbstractIntervalAction BuildTreeAction(object resource, SceneObject go, ActionsResource ar)
        {
            var tar = (TreeActionResource) resource;
            var actions = new List<AbstractIntervalAction>();

            // With a TargetId, the named action is collected from every object in the root scene
            // with that id, so two matches give two actions merged into one; otherwise it is
            // collected from the building object.
            if (tar.TargetId != null) {
                List<SceneObject> l = _rootScene.FindAllById<SceneObject>(tar.TargetId);
                for (int i = 0, n = l.Count; i < n; i++) {
                    BuildersHelper.CollectSingleAction(l[i], tar.ActionName, actions);
                }
            }
            else {
                BuildersHelper.CollectSingleAction(go, tar.ActionName, actions);
            }
            return BuildersHelper.MakeActionFromList(actions);
        }

        private static AbstractState FindTargetState(BaseState parentState, string stateId)
        {
            AbstractState result = null;

            // Only the direct children of parentState are searched, and the first one whose Id
            // matches wins; a null id or no match gives null.
            if (stateId != null) {
                for (int i = 0; i < parentState.Children.Count; ++i) {
                    AbstractState child = parentState.Children[i];
                    if (stateId == child.Id) {
                        result = child;
                        break;
                    }
                }
            }
            return result;
        }

        private static void SetInitialState(BaseState state, StateResource sr)
        {
            //set initial state in exclusive states
            var excl = state as ExclusiveState;
            // Only exclusive states get an initial state. An exclusive state that has children but
            // no child matching InitialState is rejected, while a childless one may have none.
            if (excl != null)
            {
                excl.InitialState = FindTargetState(state, sr.InitialState);
                if(state.Children.Count>0 && excl.InitialState == null) {
                    throw new ArgumentException("Bad STM resource: no initial state in exclusive state "+state.Id);
                }
            }
        }

        private static BaseState CreateStateFromMode(BaseState parent, ChildMode mode)
        {
            // Any mode other than Exclusive or Parallel gives null.
            switch (mode)
            {
                case ChildMode.Exclusive: return new ExclusiveState(parent);
                case ChildMode.Parallel: return new ParallelState(parent);
                default: return null;
            }
        }

        public BaseState BuildStateMachine(SceneObject so, StateMachineResource smr, SceneObject sc)
        {
            // A missing object or resource gives null. The root state has no parent and takes the
            // resource's ChildMode.
            if (so == null || smr == null) return null;
            _rootScene = sc;
            // Forgets subscriptions recorded by a previous build, so this machine subscribes to
            // its events anew.
            _eventHash.Clear();
            _statesWithTransitions = new List<AbstractStateResource>(100);
            _stateResources = new Dictionary<AbstractStateResource, AbstractState>();

            BaseState sm = CreateStateFromMode(null, smr.ChildMode);

            //creating states
            foreach (string key in smr.States.Keys)
            {
                AbstractStateResource stateResource = smr.States[key];
                BuildChildState(so, stateResource, sm);
            }

            // we have to make transitions after we have resources for all states created
            // so we use list of states with transitions which we created while creating states tree
            for(int i = 0, n = _statesWithTransitions.Count; i < n; i++)
            {
                AbstractStateResource sr = _statesWithTransitions[i];
                // Only StateResource entries are recorded, by BuildState, so the cast finds each
                // one.
                BuildStateTransitions(sr as StateResource, sm, so);
            }

            // The root's InitialState must name one of the root's direct children.
            SetInitialState(sm, smr);

            // building repost
            var repostTargets = new List<SceneObject>();
            // Each repost id is searched across the whole scene sc, not only under so.
            if(smr.RepostTargets != null)
            {
                for (int i=0, n = smr.RepostTargets.Length; i < n; ++i)
                {
                     repostTargets.AddRange(sc.FindAllById<SceneObject>(smr.RepostTargets[i]));
                }
            }

            if (smr.RepostToChild) {
                for (int i=0, n = so.Children.Count; i < n; ++i) {
                    SceneObject ch = so.Children[i];
                    if (ch != null) repostTargets.Add(ch);
                }
            }

            if (repostTargets.Count > 0) {
                // The handler captures the list, so targets are fixed at build time. An object
                // listed twice, for example matched by two ids or both listed and a child,
                // receives each event twice. Objects without a state machine are skipped when the
                // event is sent.
                sm.EventPosted += delegate(Event e) {
                    for (int i=0, n = repostTargets.Count; i<n; ++i) {
                        BaseState bs = repostTargets[i].StateMachine;
                        if (bs != null) bs.SendEvent(e);
                    }
                };
            }

            // Drops the per-build references; _eventHash keeps its keys until the next build
            // clears it.
            _rootScene = null;
            _stateResources = null;
            _statesWithTransitions = null;
            return sm;
        }

        void BuildChildState(SceneObject so, AbstractStateResource resource, BaseState parentState)
        {
            Func<SceneObject, AbstractStateResource, BaseState, AbstractState> f;
            // The lookup uses the exact runtime type, so a subclass of a registered resource type
            // is not built.
            _buildStateFuncs.TryGetValue(resource.GetType(), out f);
            if (f != null) {
                AbstractState state = f(so, resource, parentState);
                // The enter action and property setters are attached after the state, and for a
                // StateResource its whole subtree, has been built.
                state.EnterAction = BuildAnimation(resource.OnEnter, so);
                if (resource.SelfProperties != null) BuildSetProperties(state, so, resource.SelfProperties);
                if (resource.OtherProperties != null) {
                    foreach (string k in resource.OtherProperties.Keys) {
                        // Each key is an object id searched across the root scene. A value that is
                        // not a string-to-object dictionary becomes null, and BuildSetProperties
                        // then does nothing.
                        List<SceneObject> l = _rootScene.FindAllById<SceneObject>(k);
                        var properties = resource.OtherProperties[k] as Dictionary<string,object>;
                        for (int i=0, n = l.Count; i < n; i++)
                            BuildSetProperties(state, l[i], properties);
                    }
                }
            }
        }

        AbstractState BuildState(SceneObject so, AbstractStateResource resource, BaseState parent)
        {
            var sr = (StateResource)resource;
            BaseState state = CreateStateFromMode(parent, sr.ChildMode);
            state.Id = resource.Id;
            // The state is stored before its children are built, so the transition pass can look
            // up every state, nested ones included.
            _stateResources[resource] = state;
            if (sr.Transitions.Count > 0)
            {
                _statesWithTransitions.Add(resource);
            }

            //creating child states
            foreach (string key in sr.States.Keys)
            {
                AbstractStateResource stateResource = sr.States[key];
                BuildChildState(so, stateResource, state);
            }

            // The initial state is resolved only after the children exist, because it is searched
            // among them.
            SetInitialState(state, sr);

            return state;
        }

        AbstractState BuildFinalState(SceneObject so, AbstractStateResource resource, BaseState parent)
        {
            var state = new FinalState(parent);
            _stateResources[resource] = state;
            state.Id = resource.Id;
            return state;
        }

        static void BuildSetProperties(AbstractState state, SceneObject so, Dictionary<string, object> properties)
        {
            if (properties == null) return;
            
            // Each key names a property in the object's property map, and unknown names are
            // skipped. The value is converted once here, with the holder's default object passed
            // to the converter, and is then set on the object every time the state raises
            // Entering.
            foreach (string key in properties.Keys)
            {
                IPropertyHolder ph = so.GetPropertyMap().GetPropertyHolder(key);
                if (ph != null) {
                    var value = Evtero.Scene.Builders.V2.ResourceConverter.ConvertObject(ph.PropertyType, properties[key], ph.DefaultObject);
                    state.Entering += delegate { ph.SetObject(so, value); };
                }
            }
        }

        void BuildStateTransitions(StateResource sr, BaseState sm, SceneObject so)
        {
            if (sr == null) return;
            // The resource was stored by BuildState, which creates a BaseState, so the cast holds.
            BaseState state = (BaseState) _stateResources[sr];
            for (int i = 0, n=sr.Transitions.Count; i < n; ++i)
            {
                AbstractTransitionResource transitionResource = sr.Transitions[i];
                BuildTransition(state, transitionResource, sm, so);
            }
        }

        void BuildTransition(BaseState sourceState, AbstractTransitionResource resource, BaseState sm, SceneObject so)
        {
            Func<BaseState, AbstractTransitionResource, BaseState, SceneObject, AbstractTransition[]> f;
            _buildTransitionFuncs.TryGetValue(resource.GetType(), out f);
            if (f != null) {
                // One resource can yield several transitions, one per event source. All of them
                // share the resource's Id and the single action instance built here.
                AbstractTransition[] transitions = f(sourceState, resource, sm, so);
                AbstractIntervalAction animation = BuildAnimation(resource.Action, so);
                for (int i=0, n=transitions.Length; i < n; i++) {
                    AbstractTransition t = transitions[i];
                    t.Id = resource.Id;
                    t.Action = animation;
                    sourceState.AddTransition(t);
                }
            }
        }

        AbstractTransition[] BuildIdEventTransition(BaseState sourceState, AbstractTransitionResource resource, BaseState sm, SceneObject so)
        {
            var transitions = new AbstractTransition[1];
            var tr = (IdEventTransitionResource)resource;

            AbstractState targetState = null;
            // A null target id makes a self-transition. Otherwise the target is searched among the
            // source's siblings; a root source state or an unmatched id leaves the target null.
            if (tr.TargetStateId == null) {
                targetState = sourceState;
            } else if (sourceState.ParentState != null) {
                targetState = FindTargetState(sourceState.ParentState, tr.TargetStateId);
            }
            var transition = new RuleTransition(targetState, sourceState);
            // The transition's rule is built from the resource's EventId as its parameter.
            transition.Rule = new ParameterRule<string>(tr.EventId);
            transitions[0] = transition;
            return transitions;
        }

        AbstractTransition[] BuildActionTransition(BaseState sourceState, AbstractTransitionResource resource, BaseState sm, SceneObject so)
        {
            var atr = (ActionTransitionResource)resource;
            List<object> sources;
            // Sources are taken by precedence: objects with ObjectId anywhere in the root scene,
            // then states with StateId inside this machine, then the building object itself. Zero
            // matches give an empty array, and so no transitions.
            if (!string.IsNullOrEmpty(atr.ObjectId)) {
                // search among objects
                sources = _rootScene.FindAllById<object>(atr.ObjectId);
            } else if (!string.IsNullOrEmpty(atr.StateId)) {
                // search among states
                sources = new List<object>(sm.FindAllStatesById<object>(atr.StateId));
            } else {
                // subscribing to our own action
                sources = new List<object>{so};
            }

            int sourcesCount = sources.Count;
            var transitions = new AbstractTransition[sourcesCount];

            AbstractState targetState = null;
            if(string.IsNullOrEmpty(atr.TargetStateId))
            {
                targetState = sourceState;
            }
            else if(sourceState.ParentState != null) {
                targetState = FindTargetState(sourceState.ParentState, atr.TargetStateId);
            }
            
            for (int i = 0; i < sourcesCount; i++)
            {
                object source = sources[i];
                var ek = new EventKey(atr.ActionName, source);
                // The source's event is subscribed once per build. Later transitions with the same
                // action name and source only add a rule.
                if (!_eventHash.Contains(ek)) {
                    // not found in a hash: action is new, subscribing to its event
                    var evt = source.GetType().GetRuntimeEvent(atr.ActionName);
                    if (evt != null) {
                        var methodInfo = evt.EventHandlerType.GetTypeInfo().GetDeclaredMethod("Invoke");
                        var parameterInfos = methodInfo.GetParameters();
                        var parameterTypes = new Type[parameterInfos.Length];
                        for (var j = 0; j< parameterInfos.Length; j++)
                        {
                            parameterTypes[j] = parameterInfos[j].ParameterType;
                        }
                        Type2Generic.Process<SignalEventContext, Unit>(parameterTypes, new SignalEventContext(atr.ActionName, source, sm), _signalEventSubscriber);
                    }
                    // adding to a hash an event key (action name + source)
                    _eventHash.Add(ek);
                }

                // ActionParams must not be null. The rule's type arguments are the runtime types
                // of its values, so params {1, "a"} give {Int32, String}, and the rule is created
                // from the signal name, the source and these values.
                var types = new Type[atr.ActionParams.Length];
                for (int j = 0; j < atr.ActionParams.Length; ++j)
                {
                    types[j] = atr.ActionParams[j].GetType();
                }

                IRule rule = Type2Generic.Process(types, new SignalRuleContext {SignalName = atr.ActionName, SignalSource = source, Params = atr.ActionParams}, _signalRuleCreator);
                var transition = new RuleTransition(targetState, sourceState);
                transition.Rule = rule;

                transitions[i] = transition;
            }

            return transitions;
        }

        AbstractIntervalAction BuildAnimation(object actionResource, SceneObject so)
        {
            // A null action resource gives no action; the ActionsResource argument is passed as
            // null.
            return actionResource !=  null ? _actionBuilder.BuildAction(actionResource, so, null) : null;
        }
    }
}
