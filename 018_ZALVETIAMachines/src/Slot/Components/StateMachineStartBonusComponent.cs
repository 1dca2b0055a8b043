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

        /// <summary>The state machine takes the response again and leaves its bonus state for what follows (a recovered bonus,
        /// played, no more a bonus: to init, as its recovery's transitions read it, the reels game's flow clearing it alike).</summary>
        protected override void ResumeSlot(bool isResume)
        {
            if (isResume)
            {
                if (GameStateMachine.ActiveStateIs(GameStateMachine.BonusRecovery.Id))
                    GameStateMachine.BonusRecovery.CurrentResponse.IsBonus = false;
                GameStateMachine.Resume();
            }
        }
    }
}
