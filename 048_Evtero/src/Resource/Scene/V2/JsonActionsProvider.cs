/*
 * Turns parsed JSON dictionaries into action resource objects. A table keyed by each dictionary's
 * "type" value selects the handler. Leaf types go straight to JsonDeserializer, while Sequence,
 * Parallel, Repeat and Timed call back into ParseActionResource for the actions nested inside
 * them. Wherever a nested action is expected, a string is kept as it is and a dictionary is
 * parsed. GetActionsResource is the entry point and builds a map from name to action.
 */
using System;
using System.Collections.Generic;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class JsonActionsProvider
    {
        /// <summary>
        /// Keys are matched exactly and case-sensitively against "type". Calling Add with a name
        /// that is already present throws.
        /// </summary>
        private readonly Dictionary<string, Func<Dictionary<string, object>, object>> _funcDict;

        public JsonActionsProvider()
        {
            _funcDict = new Dictionary<string, Func<Dictionary<string, object>, object>>();
            _funcDict.Add("Method", JsonDeserializer.Deserialize<MethodActionResource>);
            _funcDict.Add("Interpolate", JsonDeserializer.Deserialize<InterpolateActionResource>);
            _funcDict.Add("Discrete", JsonDeserializer.Deserialize<DiscreteActionResource>);
            _funcDict.Add("Empty", JsonDeserializer.Deserialize<EmptyActionResource>);
            _funcDict.Add("PostSmEvent", JsonDeserializer.Deserialize<PostStateMachineEventResource>);
            _funcDict.Add("Tree", JsonDeserializer.Deserialize<TreeActionResource>);

            _funcDict.Add("Sequence", Sequence);
            _funcDict.Add("Parallel", Parallel);
            _funcDict.Add("Repeat", Repeat);
            _funcDict.Add("Timed", Timed);
        }

        protected object Repeat(Dictionary<string, object> dict)
        {
            var res = JsonDeserializer.Deserialize<RepeatActionResource>(dict);
            var action = dict["action"];
            // A missing "action" key throws KeyNotFoundException. A value that is neither a string
            // nor a dictionary reaches ParseActionResource as null, and indexing it there throws
            // NullReferenceException.
            res.Action = action is string? action : ParseActionResource(action as Dictionary<string, object>);
            return res;
        }

        protected object Timed(Dictionary<string, object> dict)
        {
            var res = JsonDeserializer.Deserialize<TimedActionResource>(dict);
            var action = dict["action"];
            res.Action = action is string ? action : ParseActionResource(action as Dictionary<string, object>);
            return res;
        }

        protected object Sequence(Dictionary<string, object> dict)
        {
            return new SequenceActionResource
                   {
                       Actions = ParseActionsResource(dict)
                   };
        }

        protected object Parallel(Dictionary<string, object> dict)
        {
            return new ParallelActionResource
                   {
                       Actions = ParseActionsResource(dict)
                   };
        }

        public object ParseActionResource(Dictionary<string, object> dict)
        {
            object res = null;
            // A missing "type" throws, and a non-string "type" fails the cast. A type not found in
            // the table leaves func null, so the result is null instead of an exception.
            var type = (string) dict["type"];

            Func<Dictionary<string, object>, object> func;
            _funcDict.TryGetValue(type, out func);
            if(func != null) {
                res = func(dict);
            }

            return res;
        }

        protected object[] ParseActionsResource(Dictionary<string, object> dict)
        {
            // "actions" must be an object[], otherwise the cast throws. The result has the same
            // length and order, and an element of unknown type becomes a null slot.
            var actions = (object[]) dict["actions"];
            var length = actions.Length;
            var resultActions = new object[length];
            for(var i = 0; i < length; i++) {
                var action = actions[i];
                resultActions[i] = action is string? action : ParseActionResource(action as Dictionary<string, object>);
            }

            return resultActions;
        }

        /// <summary>
        /// Each top-level key names an action. A dictionary whose type is unknown is dropped, a
        /// string is stored unchanged, and a value of any other kind is skipped.
        /// </summary>
        public ActionsResource GetActionsResource(Dictionary<string, object> dict)
        {
            var result = new ActionsResource();
            foreach(var key in dict.Keys) {
                var sourceActionDict = dict[key] as Dictionary<string, object>;
                if(sourceActionDict != null) {
                    var action = ParseActionResource(sourceActionDict);
                    if(action != null) {
                        result.Actions.Add(key, action);
                    }
                } else if(dict[key] is string) {
                    result.Actions.Add(key, dict[key]);
                };
            }

            return result;
        }
    }
}
