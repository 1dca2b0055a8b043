namespace Evtero.Scene.V2.Builders.V3
{
	/// <summary>
	/// What NodeBuilder.BuildNodes gives back: every built scene object, by build position, and the
	/// root (the last one built). Left unset when the scene has no nodes.
	/// </summary>
	public struct NodeBuilderResult
	{
		public SceneObject Root;
		public SceneObject[] Nodes;
	}
}
