/*
 * Builds a linear layout group scene object with DefaultStrategyCollection entry 2 horizontally
 * and entry 1 vertically; VerticalLayoutGroupSceneObject uses the same two entries swapped.
 */
using Evtero.Layouts;
using Evtero.Layouts.Segments;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="HorizontalLayoutGroupSceneObject"/>.
	/// </summary>
	public class HorizontalLayoutGroupSceneObject : LinearLayoutGroupSceneObject
	{

		public HorizontalLayoutGroupSceneObject(Game game)
			: base(game, StrategyCollection.DefaultStrategyCollection[2], StrategyCollection.DefaultStrategyCollection[1])
		{
			
		}

	}
}
