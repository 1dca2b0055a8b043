/*
 * Recognizes drag and drop as a small state machine. Begin arms it. In the Begin state, a move
 * farther than NormalizedThreshold * Dimension raises DragDrop with state Begin and switches to
 * Drag, but only if more than StartTime has passed since the touch began. A faster move marks the
 * gesture Cancelled with no event. In Drag, each move raises Drag and End raises Drop. Cancel
 * raises Cancelled unless the gesture has already dropped.
 */
using System;


namespace Evtero.Input
{
	public class DragDropGesture : ITouchListener
	{
		public event Action<Touch, Touch, DragDropState> DragDrop;


		public DragDropGesture(float dimension)
		{
			NormalizedThreshold = DefaultNormalizedThreshold;
			StartTime           = DefaultStartTime;

			Dimension           = dimension;
		}


		public void Begin(Touch begin)
		{
			_state = DragDropState.Begin;
		}

		public void Cancel(Touch begin)
		{
			if (_state != DragDropState.Drop)
			{
				_state = DragDropState.Cancelled;

				DragDrop?.Invoke(begin, begin, _state);
			}
		}

		public void End(Touch begin, Touch up)
		{
			if (_state == DragDropState.Drag)
			{
				_state = DragDropState.Drop;

				DragDrop?.Invoke(begin, up, _state);
			}
		}

		public void Move(Touch begin, Touch move)
		{
			switch (_state)
			{
				case DragDropState.Begin:
				{
					var dx = begin.Location.X - move.Location.X;
					var dy = begin.Location.Y - move.Location.Y;

					var squareDistance = dx*dx + dy*dy;

					// Example: Dimension 1000 with the default 0.03 gives 30 units, squared to 900
					// so it compares with squareDistance without a square root.
					var threshold = NormalizedThreshold * Dimension;

					threshold *= threshold;

					if (squareDistance > threshold)
					{
						// Touch.Time difference against StartTime (default 300); a move that
						// crosses the threshold too soon ends the gesture for the rest of the
						// touch.
						if (move.Time - begin.Time > StartTime)
						{
							// The event still carries state Begin here; the state switches to Drag
							// right after.
							DragDrop?.Invoke(begin, move, _state);

							_state = DragDropState.Drag;
						}
						else
						{
							_state = DragDropState.Cancelled;
						}
					}

					break;
				}

				case DragDropState.Drag:
					DragDrop?.Invoke(begin, move, _state);
					break;
			}
		}


		public int   StartTime;
		public float Dimension;
		public float NormalizedThreshold;

		private DragDropState _state;

		public static int   DefaultStartTime = 300;
		public static float DefaultNormalizedThreshold = 0.03f; // 3 percent of view's dimension
	}
}
