/*
 * Builds a linear layout group scene object that passes entry 1 of DefaultStrategyCollection as
 * both its horizontal and its vertical strategy.
 */
using Evtero.Layouts;
using Evtero.Layouts.Segments;
using Evtero.Components;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="FillLayoutGroupSceneObject"/>.
	/// </summary>
	public class FillLayoutGroupSceneObject : LinearLayoutGroupSceneObject
	{

		public FillLayoutGroupSceneObject(Game game)
			: base(game, StrategyCollection.DefaultStrategyCollection[1], StrategyCollection.DefaultStrategyCollection[1])
		{

		}

	}
}
