/*
 * Aligns children to a point on the parent's bounding rectangle, picked per axis by HAlignment and
 * VAlignment through the base class's AlignOffset.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class ParentAlignmentSceneObject : AbstractAlignmentSceneObject
	{
		private Vector2D _vector;

		public ParentAlignmentSceneObject(Game game) : base(game)
		{
		}

		/// <summary>
		/// The point of the parent's rectangle that the alignments name.
		/// </summary>
		protected override ref readonly Vector2D GetPosition(TransformModel parentModel)
		{
			Rectangle bounds = Parent != null ? Parent.BoundingRect : Rectangle.Empty;
			_vector.X = AlignOffset((int)HAlignment, bounds.X, bounds.Width);
			_vector.Y = AlignOffset((int)VAlignment, bounds.Y, bounds.Height);
			// The result lives in a reused field, so each call overwrites the previous one.
			return ref _vector;
		}
	}
}
