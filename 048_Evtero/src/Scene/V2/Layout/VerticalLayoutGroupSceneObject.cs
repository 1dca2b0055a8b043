/*
 * Builds a linear layout group scene object with DefaultStrategyCollection entry 1 horizontally
 * and entry 2 vertically, mirroring HorizontalLayoutGroupSceneObject.
 */
using Evtero.Layouts;
using Evtero.Layouts.Segments;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="VerticalLayoutGroupSceneObject"/>.
	/// </summary>
	public class VerticalLayoutGroupSceneObject : LinearLayoutGroupSceneObject
	{

		public VerticalLayoutGroupSceneObject(Game game)
			: base(game, StrategyCollection.DefaultStrategyCollection[1], StrategyCollection.DefaultStrategyCollection[2])
		{

		}

	}
}
