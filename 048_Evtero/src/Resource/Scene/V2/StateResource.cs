/*
 * State tree nodes, each holding its child states by id. Id, OnEnter and the two property maps are
 * not JSON members; JsonStateMachineProvider.ParseState sets them. StateResource adds transitions,
 * a child mode and an initial state id, and FinalStateResource adds nothing.
 */
using System.Collections.Generic;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class AbstractStateResource
    {
        /// <summary>
        /// Keys are the ids from the JSON "states" map, and each equals the Id of the child it
        /// holds.
        /// </summary>
        public readonly Dictionary<string, AbstractStateResource> States;

        public string Id;
        public object OnEnter;
        public Dictionary<string, object> SelfProperties;
        public Dictionary<string, object> OtherProperties;

        public AbstractStateResource()
        {
            States = new Dictionary<string, AbstractStateResource>();
        }
    }

    public class StateResource : AbstractStateResource
    {
        public readonly List<AbstractTransitionResource> Transitions;

        [JsonMember("mode")]
        public ChildMode ChildMode;

        [JsonMember("initial")]
        public string InitialState;

        public StateResource()
        {
            Transitions = new List<AbstractTransitionResource>();
        }
    }

    public class FinalStateResource : AbstractStateResource
    {
    }
}
