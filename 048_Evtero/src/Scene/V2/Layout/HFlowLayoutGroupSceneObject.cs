/*
 * Creates a layout group scene node using the first strategy of the default strategy collection.
 */
using Evtero.Layouts.Elements;

namespace Evtero.Scene.V2.Layout
{
	public class HFlowLayoutGroupSceneObject : LayoutGroupSceneObject
	{
		public HFlowLayoutGroupSceneObject(Evtero.Game game) : base(game, StrategyCollection.DefaultStrategyCollection[0])
		{
			
		}
	}
}
