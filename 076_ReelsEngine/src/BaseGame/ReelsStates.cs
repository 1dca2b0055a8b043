/*
 * State id strings plus extension helpers on BaseGameLogic. GoTo posts a ParamEvent<string>
 * wrapping the given id. The other two helpers look only at the first active state of the logic's
 * state machine. NextProcess holds "OnSlotStop", so compare against the field, not its name.
 */
namespace ReelsEngine.BaseGame
{
    public static class ReelsStates
    {
        public static string Idle = "Idle";
		public static string MakeRequest = "MakeRequest";
		public static string Stopping = "Stopping";
		public static string NextProcess = "OnSlotStop";
		public static string Stop = "Stop";
		public static string RegularSpin = "RegularSpin";
		public static string FreeSpin = "FreeSpin";
		public static string FreeSpinRecovery = "FreeSpinRecovery";
		public static string StartFreeSpin = "StartFreeSpin";
		public static string EndFreeSpin = "EndFreeSpin";
		public static string AutoSpin = "AutoSpin";
		public static string Scatter = "Scatter";
		public static string Bonus = "Bonus";

        public static string ReSpin = "ReSpin";
        public static string ReSpinRecovery = "ReSpinRecovery";
        public static string StartReSpin = "StartReSpin";
        public static string EndReSpin = "EndReSpin";
        public static string LastReSpin = "LastReSpin";

        public static void GoTo(this BaseGameLogic gameLogic, string state)
        {
            gameLogic.PostEvent(new Evtero.Events.ParamEvent<string>(state));
        }

        public static void EndActiveState(this BaseGameLogic gameLogic)
        {
            // Needs at least one active state, because the first one is taken without the Count
            // check that ActiveStateIs makes. A state with no enter action is left alone.
            var action = gameLogic.StateMachine.GetActiveStates()[0].EnterAction;
            if (action != null)
            {
                action.End();
            }
        }

        public static bool ActiveStateIs(this BaseGameLogic gameLogic, string state)
        {
            return gameLogic.StateMachine.GetActiveStates().Count > 0 &&
                   gameLogic.StateMachine.GetActiveStates()[0].Id.Equals(state);
        }
    }
}
