/*
 * Pairs an array of scene objects with a current index.
 */
using Evtero.Components;

namespace Evtero.Scene.V2.Builders.V3
{
	public class NodeArray
	{
		public SceneObject[] Nodes;
		public int CurrentIndex;
	}
}
