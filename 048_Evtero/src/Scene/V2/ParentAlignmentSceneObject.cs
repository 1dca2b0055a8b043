using Evtero.Components;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class ParentAlignmentSceneObject : AbstractAlignmentSceneObject
	{
		private Vector2D _vector;

		/// <summary>
		/// Adds no properties of its own, so the alignment property map is used.
		/// </summary>
		public ParentAlignmentSceneObject(Game game) : base(game)
		{
		}
	}
}
