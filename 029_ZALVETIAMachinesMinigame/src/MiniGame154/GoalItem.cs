/*
 * Holds a goal value together with the value it replaced and, on activation, posts state-machine
 * events to two scenes, choosing the big animation and the win dialog once that replaced value has
 * reached the maximum.
 */
using ZALVETIA.Machines.Minigame;
using Evtero.Components;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame.MiniGame154
{
	public class GoalItem : IMinigameItem
	{
        private readonly int _maxValue;

        private const string GoalState = "goal";
        private const string AnimBigState = "anim_big";

		public GameComponent Scene { private get; set; }
		public GameComponent DialogScene { private get; set; }

		private int _previousValue;
		private int _value;

		public int Value
		{
			get { return _value; }
			set
			{
                // The old value is kept because Activate tests it, not the current one; after
                // construction it is 0, so new GoalItem(5, 10) activates the plain branch.
                _previousValue = _value;
                _value = value;
			}
		}

		public GoalItem(int value, int maxValue)
		{
		    Value = value;
		    _maxValue = maxValue;
		}

		public void Activate()
		{
		    if (_previousValue >= _maxValue)
		    {
                Scene.PostStateMachineEvent(AnimBigState);   
                DialogScene.PostStateMachineEvent("win");   
		    }
		    else
		    {
		        Scene.PostStateMachineEvent("anim");
		        DialogScene.PostStateMachineEvent(GoalState);
		    }
		}
	}
}
