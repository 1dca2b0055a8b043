/*
 * Creates a layout group scene node using the second strategy (index 1) of the default strategy
 * collection.
 */
using Evtero.Layouts.Elements;

namespace Evtero.Scene.V2.Layout
{
	public class VFlowLayoutGroupSceneObject : LayoutGroupSceneObject
	{
		public VFlowLayoutGroupSceneObject(Evtero.Game game) : base(game, StrategyCollection.DefaultStrategyCollection[1])
		{

		}
	}
}
