using System.Collections.Generic;
using System.IO;
using Evtero.Json;
using Evtero.Resource.Scene.V2;

namespace Evtero.Media
{
	/// <summary>
	/// Reads scene V2 resources from their JSON: the root object goes to the JSON provider of the
	/// kind asked for. A root that is not an object gives null. The state machine provider reads
	/// its actions with the same actions provider.
	/// </summary>
	public class SceneV2ResourceProvider : ISceneV2ResourceProvider
	{
		private readonly JsonSceneProvider _sceneProvider;
		private readonly JsonActionsProvider _actionsProvider;
		private readonly JsonStateMachineProvider _stateMachineProvider;

		public SceneV2ResourceProvider()
		{
			_sceneProvider = new JsonSceneProvider();
			_actionsProvider = new JsonActionsProvider();
			_stateMachineProvider = new JsonStateMachineProvider(_actionsProvider);
		}

		private static Dictionary<string, object> Parse(Stream stream)
		{
			return new JsonReader().Read(stream) as Dictionary<string, object>;
		}

		public SceneResource GetSceneResource(Stream stream)
		{
			var dict = Parse(stream);
			return dict == null ? null : _sceneProvider.GetSceneResource(dict);
		}

		public ActionsResource GetActionsResource(Stream stream)
		{
			var dict = Parse(stream);
			return dict == null ? null : _actionsProvider.GetActionsResource(dict);
		}

		public StateMachineResource GetStateMachineResource(Stream stream)
		{
			var dict = Parse(stream);
			return dict == null ? null : _stateMachineProvider.GetStateMachineResource(dict);
		}
	}
}
