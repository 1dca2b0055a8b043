/*
 * Builds a StateMachineResource tree from parsed JSON. The root is deserialized directly, and
 * ParseChildrenStates then walks the nested "states" maps recursively. States are created through
 * _stateFuncs, keyed on each state's "type", and transitions through _transitionFuncs, keyed on
 * the names inside a state's "transitions" map. Actions for onEnter and for transitions are parsed
 * by the shared JsonActionsProvider. When no new-style action is given, the legacy self and other
 * animation keys are converted into tree and parallel action resources. A malformed state or an
 * unknown transition type is logged and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using Evtero.Dev;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class JsonStateMachineProvider
    {
        /// <summary>
        /// Handlers keyed by a state's "type": "state" builds a StateResource with transitions, and
        /// "finalState" only deserializes a FinalStateResource.
        /// </summary>
        private readonly Dictionary<string, Func<Dictionary<string, object>, AbstractStateResource>> _stateFuncs;
        /// <summary>
        /// Handlers keyed by the names under a state's "transitions" map, "action" and "idEvent".
        /// </summary>
        private readonly Dictionary<string, Func<Dictionary<string, object>, AbstractTransitionResource>> _transitionFuncs;
        private readonly JsonActionsProvider _actionsProvider;

        public JsonStateMachineProvider(JsonActionsProvider actionsProvider)
        {
            _actionsProvider = actionsProvider;
            _stateFuncs = new Dictionary<string, Func<Dictionary<string, object>, AbstractStateResource>>();
            _stateFuncs.Add("state", State);
            _stateFuncs.Add("finalState", JsonDeserializer.Deserialize<FinalStateResource>);

            _transitionFuncs = new Dictionary<string, Func<Dictionary<string, object>, AbstractTransitionResource>>();
            _transitionFuncs.Add("action", ActionTransition);
            _transitionFuncs.Add("idEvent", IdEventTransition);
        }

        /// <summary>
        /// The root passes through JsonDeserializer but not through ParseState. Its Id, onEnter and
        /// property maps are therefore never read from JSON, and its own "transitions" are not
        /// parsed here either.
        /// </summary>
        public StateMachineResource GetStateMachineResource(Dictionary<string, object> dict)
        {
            var sm = JsonDeserializer.Deserialize<StateMachineResource>(dict);
            ParseChildrenStates(dict, sm);

            return sm;
        }

        /// <summary>
        /// "states" maps a state id to a state dictionary. A missing map adds nothing, and entries
        /// whose value is not a dictionary are skipped without logging.
        /// </summary>
        protected void ParseChildrenStates(Dictionary<string, object> dict, AbstractStateResource parent)
        {
            object value = null;
            dict.TryGetValue("states", out value);
            var sourceSMDict = (value as Dictionary<string, object>);
            if(sourceSMDict != null) {
                foreach(string id in sourceSMDict.Keys) {
                    value = sourceSMDict[id];
                    var stateDict = value as Dictionary<string, object>;
                    if(stateDict != null) {
                        ParseState(id, stateDict, parent);
                    }
                }
            }
        }

        /// <summary>
        /// The order of steps is: build from "type", set Id from the map key, copy the property
        /// maps, resolve onEnter, add the state to its parent, and then recurse into its own
        /// "states". Because the Id comes from the key, it overrides any id the deserializer
        /// produced.
        /// </summary>
        protected void ParseState(string id, Dictionary<string, object> dict, AbstractStateResource parent)
        {
            object value = null;
            dict.TryGetValue("type", out value);
            if(!(value is string)) {
                Log.Error("No type in state " + id + " description");
                return;
            }

            Func<Dictionary<string, object>, AbstractStateResource> func = null;
            _stateFuncs.TryGetValue((string) value, out func);
            if(func != null) {
                var res = func(dict);
                res.Id = id;

                dict.TryGetValue("selfProperties", out value);
                var properties = value as Dictionary<string, object>;
                if(properties != null) {
                    res.SelfProperties = properties;
                }

                dict.TryGetValue("otherProperties", out value);
                properties = value as Dictionary<string, object>;
                if(properties != null) {
                    res.OtherProperties = properties;
                }

                dict.TryGetValue("onEnter", out value);
                // A string or dictionary under "onEnter" wins. A dictionary whose action type is
                // unknown parses to null, so the legacy "selfEnterAction" and "otherEnterActions"
                // keys are then used instead.
                res.OnEnter = CreateAction(value) ?? ConvertOldAnimations(dict, "selfEnterAction", "otherEnterActions");

                parent.States.Add(id, res);
                ParseChildrenStates(dict, res);
            } else {
                Log.Error("Invalid state " + id + " type (" + value + ")");
            }
        }

        /// <summary>
        /// A string is returned as a reference by name, a dictionary is parsed as an action, and
        /// any other value, null included, yields null so the caller can fall back.
        /// </summary>
        private object CreateAction(object json)
        {
            var action = json as string;
            if(action != null) {
                return action;
            }

            var dict = json as Dictionary<string, object>;
            if (dict != null) {
                return _actionsProvider.ParseActionResource(dict);
            }

            return null;
        }

        /// <summary>
        /// "transitions" maps a transition kind to an array, so {"idEvent": [t1, t2]} appends two
        /// IdEventTransitionResources in that order. Values that are not arrays are skipped without
        /// logging, while unknown kinds are logged.
        /// </summary>
        protected AbstractStateResource State(Dictionary<string, object> dict)
        {
            var stateRes = JsonDeserializer.Deserialize<StateResource>(dict);
            if(stateRes != null) {
                object value = null;
                dict.TryGetValue("transitions", out value);

                var transitionsDict = value as Dictionary<string, object>;
                if(transitionsDict != null) {
                    var dictTransitions = transitionsDict;
                    foreach(var type in dictTransitions.Keys) {
                        var transitions = dictTransitions[type] as object[];
                        if(transitions != null) {
                            Func<Dictionary<string, object>, AbstractTransitionResource> func = null;
                            _transitionFuncs.TryGetValue(type, out func);
                            if (func != null) {
                                for(int i = 0, l = transitions.Length; i < l; i++) {
                                    // An array element that is not a dictionary reaches the
                                    // handler as null. ParseTransition ignores a null source, and
                                    // ActionTransition returns early on one.
                                    var transition = func(transitions[i] as Dictionary<string, object>);
                                    if (transition != null) {
                                        stateRes.Transitions.Add(transition);
                                    }
                                }
                            } else {
                                Log.Error("Invalid transition type - " + type);
                            }
                        }
                    }
                }
            }

            return stateRes;
        }

        /// <summary>
        /// Converts the legacy keys into a single action. For example, self ["a"] alone returns
        /// "a", self ["a", "b"] returns a Parallel of both, and self ["a"] with other {"door":
        /// ["open"]} returns a Parallel of "a" and a Tree {open, door}. The elements of the self
        /// array are returned unparsed. When neither key exists, or self is an empty array with no
        /// other map, the result is null.
        /// </summary>
        private object ConvertOldAnimations(Dictionary<string, object> source, string selfName, string otherName)
        {
            List<object> actions = null;
            var selfActions = source.ContainsKey(selfName) ? source[selfName] as object[] : null;
            var otherActions = source.ContainsKey(otherName) ? source[otherName] as Dictionary<string, object> : null;

            if(selfActions != null) {
                if(otherActions == null) {
                    if(selfActions.Length == 1) {
                        return selfActions[0];
                    }
                    if(selfActions.Length > 1) {
                        return new ParallelActionResource
                               {
                                   Actions = selfActions
                               };
                    }
                    return null;
                }

                actions = new List<object>();
                actions.AddRange(selfActions);
            }

            if(otherActions != null) {
                if(actions == null) {
                    actions = new List<object>();
                }

                foreach(var idActionsPair in otherActions) {
                    var actionNames = idActionsPair.Value as object[];
                    if(actionNames != null) {
                        // The foreach casts every element to string, so a non-string action name
                        // throws InvalidCastException.
                        foreach(string actionName in actionNames) {
                            actions.Add(new TreeActionResource
                                        {
                                            ActionName = actionName,
                                            TargetId = idActionsPair.Key
                                        });
                        }
                    }
                }
            }

            if(actions != null) {
                if(actions.Count == 1) {
                    return actions[0];
                }
                if(actions.Count > 1) {
                     return new ParallelActionResource
                                  {
                                      Actions = actions.ToArray()
                                  };
                }
            }

            return null;
        }

        private void ParseTransition(AbstractTransitionResource res, Dictionary<string, object> source)
        {
            if(source == null) {
                return;
            }

            object selfAnims;
            source.TryGetValue("animation", out selfAnims);

            // A string or dictionary under "animation" wins. Otherwise "selfAnimation" and
            // "otherAnimations" are converted, and Action is null when neither is present.
            res.Action = CreateAction(selfAnims) ?? ConvertOldAnimations(source, "selfAnimation", "otherAnimations");
        }

        protected AbstractTransitionResource IdEventTransition(Dictionary<string, object> dict)
        {
            var transitionRes = JsonDeserializer.Deserialize<IdEventTransitionResource>(dict);
            ParseTransition(transitionRes, dict);

            return transitionRes;
        }

        protected AbstractTransitionResource ActionTransition(Dictionary<string, object> dict)
        {
            var transitionRes = JsonDeserializer.Deserialize<ActionTransitionResource>(dict);
            if(dict == null) {
                return transitionRes;
            }

            object actionParams;
            // A missing "params" key gives an empty array. A "params" value that is present but
            // not an array leaves ActionParams null.
            if(dict.TryGetValue("params", out actionParams)) {
                transitionRes.ActionParams = actionParams as object[];
            } else {
                transitionRes.ActionParams = new object[0];
            }

            ParseTransition(transitionRes, dict);

            return transitionRes;
        }
    }
}
