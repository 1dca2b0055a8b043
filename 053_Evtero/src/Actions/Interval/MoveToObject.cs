/*
 * Tweens a scene object's position toward another object and recomputes the target on every
 * update, so a destination that moves is still followed.
 */
using Evtero.Scene.V2;

namespace Evtero.Actions.Interval
{
	public class MoveToObject : InterpolateIntervalAction<Vector2D>
	{
		readonly SceneObject _source;
		readonly SceneObject _dest;

		public MoveToObject(SceneObject source, SceneObject dest)
		{
			_source = source;
			_dest = dest;

			ValueChange += position => 
			{
			    _source.TransformModel.Position = position;
			};
		}

		public override void Begin()
		{
		    StartValue = _source.TransformModel.Position;

			base.Begin();
		}

		protected override bool Update(float elapsedtime, float lastupdatetime)
		{
			// Converts the destination's world position into the source parent's space, the same
			// space as Position, so the source must have a parent.
			TransformOrigin2D.InvertTransformVector(ref _source.Parent.TransformModel.WorldTransform,
				ref _dest.TransformModel.WorldTransform.Position, out EndValue);

			return base.Update(elapsedtime, lastupdatetime);
		}
	}
}
