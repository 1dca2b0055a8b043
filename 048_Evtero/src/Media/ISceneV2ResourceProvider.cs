using System.IO;
using Evtero.Resource.Scene.V2;

namespace Evtero.Media
{
	/// <summary>
	/// Reads the scene V2 resources (scene description, named actions, state machine), each from
	/// its own stream.
	/// </summary>
	public interface ISceneV2ResourceProvider
	{
		SceneResource GetSceneResource(Stream stream);
		ActionsResource GetActionsResource(Stream stream);
		StateMachineResource GetStateMachineResource(Stream stream);
	}
}
