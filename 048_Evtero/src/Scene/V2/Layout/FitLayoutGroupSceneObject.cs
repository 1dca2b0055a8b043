/*
 * Builds a linear layout group scene object that passes entry 0 of DefaultStrategyCollection as
 * both its horizontal and its vertical strategy.
 */
using Evtero.Layouts;
using Evtero.Layouts.Segments;
using Evtero.Components;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="FitLayoutGroupSceneObject"/>.
	/// </summary>
	public class FitLayoutGroupSceneObject : LinearLayoutGroupSceneObject
	{

		public FitLayoutGroupSceneObject(Game game)
			: base(game, StrategyCollection.DefaultStrategyCollection[0], StrategyCollection.DefaultStrategyCollection[0])
		{

		}

	}
}
