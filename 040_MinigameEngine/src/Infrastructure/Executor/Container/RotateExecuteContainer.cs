/*
 * Builds one timed step per listed element. The end angle is evaluated once from the message for
 * all elements. The start is StartValue, or each element's current skew X when StartValue is
 * empty. Every interpolated angle is written to both skew axes of the element's transform.
 */
using System.Collections.Generic;
using System.Globalization;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// Turns the elements from the start angle (their own when none is given) to the end angle,
	/// in degrees, over the duration.
	/// </summary>
	public class RotateExecuteContainer : StartEndExecuteContainer
	{
		public RotateExecuteContainer() : base(ExecuteType.RotateElementAction)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
		{
			var end = ToAngle(context.Eval(EndValue));
			foreach (var elementId in elements)
			{
				// A missing id throws, so later elements get no step.
				var element = scene.FindByUniqueId(elementId, '.');
				if (element == null)
					throw new System.ArgumentException($"There are no element with id: {elementId}");
				var start = string.IsNullOrEmpty(StartValue) ? element.TransformModel.Skew.X : ToAngle(context.Eval(StartValue));
				// The time curve raises t to Speed: with Speed 2 at t=0.5 the fraction is 0.25, so
				// the angle is a quarter of the way from start to end.
				var action = new InterpolateIntervalAction<float>()
					.WithParameters(ActionDuration, start, end, (a, b, t) => a + (b - a) * t, angle => element.TransformModel.Skew = new Vector2D(angle, angle))
					.WithTimeFunction(t => (float)System.Math.Pow(t, Speed));
				yield return CreateActionExecutor(action, scene);
			}
		}

		private static float ToAngle(object value)
		{
			// Parsing uses the invariant culture, so "12.5" reads the same on any locale; a
			// non-numeric value throws.
			return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}
	}
}
