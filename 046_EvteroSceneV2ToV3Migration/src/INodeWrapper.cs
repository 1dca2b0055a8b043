/*
 * Gives one read-only view of transform, bounds, frame pulse and state over two different scene
 * element kinds.
 */
using Evtero.Fsm;
using Evtero.Models;

namespace Evtero.Scene.V2ToV3Migration
{
	public interface INodeWrapper
	{
		TransformModel TransformModel
		{
			get;
		}

		bool HasFramePulse
		{
			get;
		}

		IFramePulse FramePulse
		{
			get;
		}

		bool HasState
		{
			get;
		}

		BaseState State
		{
			get;
		}

		Rectangle BoundingRect
		{
			get;
		}
	}
}
