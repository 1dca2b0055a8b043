/*
 * Ties the base panel to the machine's single reel engine and state machine. ProcessEnvironment
 * must run before Subscribe, which hooks the engine's reel stops and the InitGame and MakeRequest
 * entries without a null check. Each reel stop reads the Stop state's current answer and the
 * base's landing calculator. It adds the entities it animates to the shared anticipated list,
 * which the base's Run stops and clears after the spin. A stop pressed by the user halts
 * anticipation until the next Accelerate resets the flag.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    /// <summary>
    /// A jackpot panel over the slot's one reel engine: the game's start shows the counters (frozen when it resumes in
    /// free spins), each request rolls them, and each stopped reel that can still bring a jackpot anticipates its
    /// jackpot icons (with the reel's anticipation sound) while one that cannot ends the anticipation.
    /// </summary>
    public abstract class BaseSingleEngineJackpotPanelComponent : BaseJackpotPanelComponent
    {
        /// <summary>
        /// Null until ProcessEnvironment runs; Unsubscribe checks for that.
        /// </summary>
        protected ReelEngine _reelEngine;

        protected BaseSingleEngineJackpotPanelComponent(IBaseJackpotPanelHelper helper) : base(helper)
        {
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            _reelEngine = MachineEnvironment.ReelEngine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelEngine.ReelStoped += OnReelStopped;
            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
                GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            }

            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= OnReelStopped;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// At game start the answer is parsed with onStart true, so a jackpot won in it is not
        /// flagged as a win. If the game resumes in free spins, OnFreeSpinsStart sets each
        /// PrevValue to its CurValue, so a counter at 5000 rolls from 5000 to 5000 and stays put.
        /// Otherwise UpdateJackpots(false) has lowered PrevValue and the counters roll up. The
        /// answer and its FreeSpins must not be null.
        /// </summary>
        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            ParseProgressiveStates(current, true);
            UpdateJackpots(false);
            if (current.FreeSpins.Count > 0)
            {
                OnFreeSpinsStart();
            }

            StartJackpotPanelAnimations();
        }

        private void OnReelStopped(int reelIndex)
        {
            var response = GameStateMachine?.Stop.CurrentResponse;
            if (_isStoppedByUser || response == null)
            {
                return;
            }

            var viewReels = response.ViewReels;
            // A reel the calculator does not allow ends the anticipation when it shows a jackpot
            // icon; the ended entities stay listed until Run clears them.
            if (!IsReelAnticipated(reelIndex))
            {
                if (_helper.IsJackpotIconOnReel(viewReels, reelIndex))
                {
                    StopAnimation(_anticipatedEntities, AnticipationAnimation);
                }

                return;
            }

            var isStarted = false;
            var reel = viewReels[reelIndex];
            for (var line = 0; line < reel.Count; line++)
            {
                if (!_helper.IsJackpotIcon(reel[line]))
                {
                    continue;
                }

                var entity = _reelEngine.GetForceStopedEntity(reelIndex, line);
                if (entity != null)
                {
                    _reelEngine.StartAnimation(entity, AnticipationAnimation);
                    _anticipatedEntities.Add(new JackpotEntity { Entity = entity });
                }

                // Set even when no entity is found, so the sound still plays for a jackpot icon on
                // the reel.
                isStarted = true;
            }

            // The length check covers the empty array kept until Load(int) fills one sound per
            // column; Stop before Play restarts a sound that is still playing.
            if (isStarted && reelIndex < _anticipationSounds.Length && _anticipationSounds[reelIndex] != null)
            {
                _anticipationSounds[reelIndex].Stop();
                _anticipationSounds[reelIndex].Play();
            }
        }

        /// <summary>
        /// jackpotId is not read here: every jackpot icon on the stopped grid is collected, each
        /// with EngineIndex left at 0.
        /// </summary>
        protected override IList<JackpotEntity> GetJackpotEntities(List<List<int>> viewReels, int jackpotId)
        {
            var entities = new List<JackpotEntity>();
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    Entity entity;
                    if (_helper.IsJackpotIcon(viewReels[reel][line]) && (entity = _reelEngine.GetStopedEntity(reel, line)) != null)
                    {
                        entities.Add(new JackpotEntity { Entity = entity });
                    }
                }
            }

            return entities;
        }

        protected override void StartAnimation(IList<JackpotEntity> entities, string animation)
        {
            foreach (var entity in entities.ToList())
            {
                _reelEngine.StartAnimation(entity.Entity, animation);
            }
        }

        protected override void StopAnimation(IList<JackpotEntity> entities, string animation)
        {
            foreach (var entity in entities.ToList())
            {
                _reelEngine.StopAnimation(entity.Entity, animation);
            }
        }
    }
}
