/*
 * Wires the respin states of the game state machine. StartReSpin and ReSpin use the base handlers,
 * and the last respin requests a new result. When a respin ends, the next state is chosen from the
 * free spin and auto spin counters.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    public class WildQueensReelsGame : BaseReelsGame
    {
        public WildQueensReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
            : base(gameConfig, maxReSpinsQuantity)
        {
        }

        protected override void CreateReSpinLogic()
        {
            GameLogic.StartReSpin.Entered += OnStartReSpinsEntered;
            GameLogic.ReSpin.Entered += OnReSpinEntered;
            GameLogic.LastReSpin.Entered += () => ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
            GameLogic.EndReSpin.Entered += () => 
                                {
                                    // Free spins still pending take priority over every other
                                    // case.
                                    if (currentResponse.CurrentFreeSpins > 0)
                                    {
                                        ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
                                        return;
                                    }
                                    // && binds tighter than ||, so the previousResponse null check
                                    // guards only the first clause. A free spin run that just
                                    // finished, remaining auto spins or a last auto spin all lead
                                    // to a regular spin.
                                    if (previousResponse != null && previousResponse.CurrentFreeSpins > 0 && currentResponse.CurrentFreeSpins == 0 || _autoSpinsCount > 0 || _lastAutoSpin)
                                    {
                                        ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
                                        return;
                                    }
                                    // With none of these, the game goes idle.
                                    ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
                                };
        }
    }
}
