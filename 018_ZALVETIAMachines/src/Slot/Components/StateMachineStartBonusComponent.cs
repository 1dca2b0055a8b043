namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Starts the bonus game as the game state machine enters its bonus (or its bonus recovery, as the slot opens
    /// in an unfinished one), instead of on the reels game's bonus; the state machine goes on once it ended.
    /// </summary>
    public class StateMachineStartBonusComponent : StartBonusComponent
    {
        public StateMachineStartBonusComponent(bool isClearScreen) : base(isClearScreen)
        {
        }

        public override void Subscribe()
        {
            GameStateMachine.Bonus.Entered += OnBonus;
            GameStateMachine.BonusRecovery.Entered += OnBonusRecovery;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Bonus.Entered -= OnBonus;
                GameStateMachine.BonusRecovery.Entered -= OnBonusRecovery;
            }
        }

        /// <summary>The state machine takes the response again and leaves its bonus state for what follows.</summary>
        protected override void ResumeSlot(bool isResume)
        {
            if (isResume)
            {
                GameStateMachine.Resume();
            }
        }
    }
}
