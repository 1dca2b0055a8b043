/*
 * Adapts an AbstractNode to INodeWrapper; frame pulse and state exist only when the node is a
 * ControlNode.
 */
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.V3;

namespace Evtero.Scene.V2ToV3Migration
{
	public class NodeWrapper : INodeWrapper
	{
		private readonly AbstractNode _node;

		public NodeWrapper(AbstractNode node)
		{
			_node = node;
		}

		public TransformModel TransformModel
		{
			get { return _node.TransformModel; }
		}

		public bool HasFramePulse
		{
			get { return _node is ControlNode; }
		}

		public IFramePulse FramePulse
		{
			// Casts without a check, so callers must test HasFramePulse or HasState first; other
			// nodes throw InvalidCastException here and in State.
			get { return ((ControlNode) _node).FramePulse; }
		}

		public bool HasState
		{
			get { return _node is ControlNode; }
		}

		public BaseState State
		{
			get { return ((ControlNode) _node).StateMachine; }
		}

		public Rectangle BoundingRect
		{
			get { return _node.BoundingRect; }
		}
	}
}
