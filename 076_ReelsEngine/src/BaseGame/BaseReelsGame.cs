/*
 * Runs a slot reels game on a state machine (GameLogic) by attaching handlers to its states and
 * transitions, and picks each next state from the current spin response. StartGame loads the start
 * response, the reel strips and the spin behaviors, restarts the machine and then jumps into any
 * bonus, scatter, free-spin or respin state that must be recovered. In each round, MakeRequest
 * awaits a response from the DoSpinRequestAsync subscriber. The transition toward Stopping picks a
 * stop animation and waits for the reels to stop, then updates the balance and awaits EndSpin.
 * NextProcess then routes to bonus, scatter, respin, free-spin or regular handling. All steps
 * share currentResponse, previousResponse and the auto-spin counters, and every lazy animation
 * reads them only when it runs.
 */
using System;
using System.Collections.Generic;
using Evtero;
using ReelsEngine.BaseGame.Config;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;
using ReSpins = ReelsEngine.EventArgs.ReSpins;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using System.Threading.Tasks;
using Evtero.Fsm;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// Does not run on its own: StartGame must run first, because every lazy action and handler
    /// uses _behaviorProvider and currentResponse, which StartGame sets.
    /// </summary>
    public class BaseReelsGame : AbstractReelsGame
    {
        /// <summary>
        /// Replaced on every MakeRequest; the lazy actions read it when they start, so they always
        /// show the latest spin and not the one present when they were built.
        /// </summary>
        protected SpinResponse currentResponse;
        /// <summary>The spin the reels game plays (the last one asked for).</summary>
        public SpinResponse CurrentResponse => currentResponse;
        /// <summary>
        /// The response before currentResponse; comparing the two shows the spin on which free
        /// spins or respins ran out, for example CurrentFreeSpins going from 1 to 0.
        /// </summary>
        protected SpinResponse previousResponse;
        protected SlotBehaviorProvider _behaviorProvider;
        /// <summary>
        /// Regular-spin strips, already transposed by TransformSpinnedReels, handed to
        /// IconEnumerator outside free spins.
        /// </summary>
        private List<List<int>> _spinnedReels;
        private List<List<int>> _freeSpinReels;
        /// <summary>
        /// Strips sent with the start-game response; used whenever the config gives no strips at
        /// all.
        /// </summary>
        private List<List<int>> _startGameSpinnedReels;
        /// <summary>
        /// Records which strip set IconEnumerator last received, so SetSpinnedReels can skip repeat
        /// calls.
        /// </summary>
        private SpinnedReelsState _spinnedReelsState = SpinnedReelsState.None;
        /// <summary>
        /// Auto spins still to play; DoAutoSpin lowers it after reporting it.
        /// </summary>
        protected long _autoSpinsCount;
        /// <summary>
        /// Set when the counter reaches zero or StopAutoSpin is called; the next end of a spin then
        /// finishes auto spins instead of asking for another.
        /// </summary>
        protected bool _lastAutoSpin;
        /// <summary>
        /// Respin count at or above this starts a new respin round (StartReSpin); a lower count is
        /// treated as a round already under way.
        /// </summary>
        protected int _maxReSpinsQuantity;

        private enum SpinnedReelsState
        {
            None,
            RegularSpin,
            FreeSpin
        }

        public event Action<long> AutoSpinsStarted;
        public event Action<long> AutoSpinsFinished;
        public event Action<long> AutoSpin;

        public event Action OnFreeSpinInResponse;
        public event Action OnReSpinInResponse;
        public event Action OnScatterInResponse;
        public event Action OnBonusInResponse;

        public event Action BonusRecovery;
        public event Action Bonus;
        public event Action<FreeSpins.Recovery> FreeSpinRecovery;
        public event Action<FreeSpins.Start> StartFreeSpins;
        public event Action<FreeSpins.End> EndFreeSpins;
        public event Action<FreeSpins.UpdateCount> OnUpdateFreeSpinCount;
        public event Action<ReSpins.Start> ReSpinStart;
        public event Action<ReSpins.Recovery> ReSpinRecovery;
        public event Action<ReSpins.Last> LastReSpin;
        public event Action<ReSpins.End> EndReSpin;
        public event Action<Awaiter<bool>> EndSpin;
        public event Action OnSlotStop;
        public event Action<List<List<int>>> StartScatter; 
        public event Action StartMakeRequest;
        public event Action EndMakeRequest; 
        public event Action<long, double> OnUpdateBalance;
        public event Action<Awaiter> EnterSlot;
        public event Action<double> ExperienceMultiplierChanged;

        /// <summary>
        /// The await in MakeRequest invokes this delegate; with several subscribers, only the task
        /// returned by the last one is awaited, as for any multicast delegate.
        /// </summary>
        public event Func<Task<SpinResponse>> DoSpinRequestAsync;

        /// <summary>
        /// Clears every event's subscriber list and unhooks IdleEntered, so the outside handlers
        /// are no longer held by this game.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                AutoSpinsStarted = null;
                AutoSpinsFinished = null;
                AutoSpin = null;

                OnFreeSpinInResponse = null;
                OnReSpinInResponse = null;
                OnScatterInResponse = null;
                OnBonusInResponse = null;

                BonusRecovery = null;
                Bonus = null;
                FreeSpinRecovery = null;
                StartFreeSpins = null;
                EndFreeSpins = null;
                OnUpdateFreeSpinCount = null;
                ReSpinStart = null;
                ReSpinRecovery = null;
                LastReSpin = null;
                EndReSpin = null;
                EndSpin = null;
                OnSlotStop = null;
                StartScatter = null;
                StartMakeRequest = null;
                EndMakeRequest = null;
                OnUpdateBalance = null;
                EnterSlot = null;
                ExperienceMultiplierChanged = null;
                DoSpinRequestAsync = null;

                if(GameLogic != null)
                    GameLogic.Idle.Entered -= IdleEntered;
            }
        }

        /// <summary>
        /// Sets current and total to the same value, so CalculateFreeSpinsQuantity adds no extra
        /// spin. It also sets IsScatter, which sends the next NextProcess pass to Scatter for the
        /// PAYING or MINI_GAME scatter types, or otherwise to StartFreeSpin. currentResponse must
        /// not be null.
        /// </summary>
        public void SetCountFreeSpins(int count)
        {
            currentResponse.CurrentFreeSpins = count;
            currentResponse.TotalFreeSpins = count;
            currentResponse.IsScatter = true;
        }

        /// <summary>
        /// Both return null while GameEnvironment is null.
        /// </summary>
        public BaseGameLogic GameLogic => GameEnvironment?.GameLogic;
        public ReelEngine ReelEngine => GameEnvironment?.ReelEngine;

        public BaseReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig)
        {
            _maxReSpinsQuantity = maxReSpinsQuantity;
        }

        /// <summary>
        /// Builds a one-shot handler for SlotsStoped. PostEvent is first declared null so the
        /// lambda can unsubscribe itself on its first call and never runs twice. It then raises the
        /// balance update and passes an awaiter with EndSpin. It moves to the given state only
        /// after that awaiter completes.
        /// </summary>
        private void PostEventAfterStopping(string state)
        {
            Action PostEvent = null;
            PostEvent = async () =>
            {
                ReelEngine.SlotsStoped -= PostEvent;

                UpdateBalance(currentResponse.WinAmount, currentResponse.FreeSpinsAmount);

                var awaiter = new Awaiter<bool>();
                EndSpin?.Invoke(awaiter);
                await awaiter;

                ReelsStates.GoTo(GameLogic, state);
            };
            // The subscription comes before the IsStopped check, so a stop is caught whether it
            // comes later or has already happened.
            ReelEngine.SlotsStoped += PostEvent;
            // Reels already stopped (a MAAS machine's own stop worker plays before its answer reaches the reels game)
            // raise no SlotsStoped again: the event is posted at once.
            if (ReelEngine.IsStopped)
                PostEvent();
        }

        /// <summary>
        /// Hook for subclasses; by default it only forwards the win and the free-spins amount to
        /// OnUpdateBalance.
        /// </summary>
        protected virtual void UpdateBalance(long winAmount, double freeSpinsAmount)
        {
            OnUpdateBalance?.Invoke(winAmount, freeSpinsAmount);
        }

        /// <summary>
        /// Each LazyAction wraps a factory, so the behavior builds its animation from
        /// currentResponse when the state or transition runs.
        /// </summary>
        protected virtual void CreateRegularSpinAnimation()
        {
            // Only the starting default for Stopping; MakeRequestToStoppingNextProcess sets a new
            // stop animation for every spin.
            GameLogic.Idle.EnterAction = new LazyAction(() => _behaviorProvider.RegularSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));

            GameLogic.Stopping.EnterAction = new LazyAction(() => _behaviorProvider.RegularSpinBehavior.StopSpin(currentResponse.ViewReels));

            // The auto-spin start animation is also used for the final auto spin (_lastAutoSpin
            // with a zero counter), not only while spins remain.
            GameLogic.IdleToMakeRequest.Action = new LazyAction(() => _autoSpinsCount > 0 || _lastAutoSpin
                                                                          ? _behaviorProvider.AutoSpinBehavior.StartSpin()
                                                                          : _behaviorProvider.RegularSpinBehavior.StartSpin());
        }

        /// <summary>
        /// RegularSpin is where the game decides what to do after a plain spin.
        /// </summary>
        protected virtual void CreateRegularSpinLogic()
        {
            GameLogic.RegularSpin.Entered += () =>
            {
                // Free spins ran out on this spin, for example previous 1 and current 0.
                // previousResponse is set to zero first because EndFreeSpin may return here when
                // auto spins remain, and otherwise this branch would send it back to EndFreeSpin
                // again.
                if (previousResponse != null && previousResponse.CurrentFreeSpins > 0 && currentResponse.CurrentFreeSpins == 0)
                {
                    previousResponse.CurrentFreeSpins = 0;
                    ReelsStates.GoTo(GameLogic, ReelsStates.EndFreeSpin);
                }
                else if (_autoSpinsCount > 0 || _lastAutoSpin)
                {
                    ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
                }
                else
                {
                    ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
                }
            };
        }

        /// <summary>
        /// Also attaches the AutoSpin entry handler, which is why CreateGameLogic calls it among
        /// the logic steps.
        /// </summary>
        protected virtual void CreateAutoSpinAnimation()
        {
            // Bonus wins take the bonus after-spin animation. On the final auto spin a zero-length
            // empty action is used, so nothing plays before auto spins end.
            GameLogic.RegularSpinsToAutoSpins.Action =
                new LazyAction(() => currentResponse.IsBonus
                                         ? _behaviorProvider.BonusBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels)
                                         : (!_lastAutoSpin ? _behaviorProvider.AutoSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels)
                                                : new EmptyIntervalAction(0)));

            GameLogic.AutoSpin.Entered += () =>
            {
                // The final auto spin has played: report the count, which is still its value from
                // before the reset, clear both fields and go to Idle.
                if (_lastAutoSpin)
                {
                    AutoSpinsFinished?.Invoke(_autoSpinsCount);
                    _autoSpinsCount = 0;
                    _lastAutoSpin = false;
                    ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
                }
                else
                {
                    DoAutoSpin();
                }
            };

            GameLogic.AutoSpinsToMakeRequest.Action = new LazyAction(() => _behaviorProvider.AutoSpinBehavior.StartSpin());
        }

        /// <summary>
        /// Reports the count and then lowers it. For example, starting at 2: AutoSpin(2), count 1,
        /// not last; next AutoSpin(1), count 0, _lastAutoSpin becomes true. The count only drops
        /// when AutoSpin has a subscriber.
        /// </summary>
        protected virtual void DoAutoSpin()
        {
            if (AutoSpin != null)
                AutoSpin(_autoSpinsCount--);

            _lastAutoSpin = _autoSpinsCount == 0;
        }

        /// <summary>
        /// Animations for ongoing free spins, for the scatter that starts them (played through the
        /// scatter behavior), and for each free-spin start.
        /// </summary>
        protected virtual void CreateFreeSpinAnimation()
        {
            GameLogic.NextProcessToFreeSpin.Action = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
            GameLogic.NextProcessToStartFreeSpin.Action = new LazyAction(() => _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
            GameLogic.FreeSpinToMakeRequest.Action = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.StartSpin());
        }

        protected virtual void CreateFreeSpinLogic()
        {
            // Switches IconEnumerator to the free-spin strips, announces the start and waits on
            // the awaiter passed with StartFreeSpins. Only then does it publish the counters and
            // leave through OnStartFreeSpinsEntered.
            GameLogic.StartFreeSpin.Entered += async () =>
            {
                SetSpinnedReels(true);

                var awaiter = new Awaiter();
                awaiter.AddRef();

                int freeSpinsQuantity = CalculateFreeSpinsQuantity();
                // previousResponse is the response before the one that granted the spins, so this
                // is how many were left before the grant.
                var previousCountFreeSpins = previousResponse?.CurrentFreeSpins ?? 0;
                SendStartFreeSpins(awaiter, previousCountFreeSpins, freeSpinsQuantity);
                await awaiter;

                UpdateFreeSpinCount(currentResponse.CurrentFreeSpins,
                                    currentResponse.TotalFreeSpins,
                                    currentResponse.IncreasingFreeSpinMultiplier);

                OnStartFreeSpinsEntered();
            };
            GameLogic.FreeSpin.Entered += OnFreeSpinEntered;

            // Publishes the counter each time a free spin is left, so the display follows
            // currentResponse after every spin.
            GameLogic.FreeSpin.Exited += () =>
            {
                UpdateFreeSpinCount(currentResponse.CurrentFreeSpins,
                                    currentResponse.TotalFreeSpins,
                                    currentResponse.IncreasingFreeSpinMultiplier);
            };

            // Switches back to the regular strips and waits for the EndFreeSpins awaiter. It goes
            // to RegularSpin (which then asks for the next auto spin) only while the counter is
            // above zero, otherwise to Idle.
            GameLogic.EndFreeSpin.Entered += async () =>
            {
                SetSpinnedReels(false);

                var awaiter = new Awaiter();
                awaiter.AddRef();

                SetEndFreeSpins(awaiter);
                await awaiter;

                if (_autoSpinsCount > 0)
                    ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
                else
                    ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
            };
        }

        /// <summary>
        /// Hook for subclasses; the previous count and the computed quantity are passed with the
        /// response's total and mode id.
        /// </summary>
        protected virtual void SendStartFreeSpins(Awaiter awaiter, int previousCountFreeSpins, int freeSpinsQuantity)
        {
            StartFreeSpins?.Invoke(new FreeSpins.Start(awaiter, previousCountFreeSpins, currentResponse.TotalFreeSpins, freeSpinsQuantity, currentResponse.freeSpinModeId));
        }

        protected virtual void SetEndFreeSpins(Awaiter awaiter)
        {
            EndFreeSpins?.Invoke(new FreeSpins.End(awaiter, currentResponse.FreeSpinsAmount, currentResponse.TotalFreeSpins, currentResponse.freeSpinModeId));
        }

        /// <summary>
        /// All respin steps use the respin after-spin animation. Reaching EndReSpin plays it only
        /// when free spins go on, otherwise a zero-length empty action.
        /// </summary>
        protected virtual void CreateReSpinAnimation()
        {
            GameLogic.NextProcessToReSpin.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
            GameLogic.NextProcessToLastReSpin.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
            GameLogic.NextProcessToStartReSpin.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
            GameLogic.NextProcessToEndReSpin.Action = new LazyAction(() => currentResponse.CurrentFreeSpins > 0
                                                                             ? _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels)
                                                                             : new EmptyIntervalAction(0));

            GameLogic.ReSpinToMakeRequest.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin());
            GameLogic.LastReSpinToMakeRequest.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin());
        }

        /// <summary>
        /// Each respin step waits on its event's awaiter before moving on, except EndReSpin, whose
        /// event has no awaiter.
        /// </summary>
        protected virtual void CreateReSpinLogic()
        {
            GameLogic.StartReSpin.Entered += async () =>
            {
                var awaiter = new Awaiter();
                awaiter.AddRef();

                ReSpinStart?.Invoke(new ReSpins.Start(awaiter, _maxReSpinsQuantity, currentResponse.ReSpinCount));
                await awaiter;
                
                OnStartReSpinsEntered();
            };

            GameLogic.ReSpin.Entered += OnReSpinEntered;

            GameLogic.LastReSpin.Entered += async () =>
            {
                var awaiter = new Awaiter();
                awaiter.AddRef();

                // The last respin is announced with a zero value as its final argument, then one
                // more spin is requested.
                LastReSpin?.Invoke(new ReSpins.Last(awaiter, _maxReSpinsQuantity, currentResponse.ReSpinCount, 0d));
                await awaiter;
                
                ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
            };

            // Returns to free spins if any remain. Otherwise it goes to RegularSpin when free
            // spins just ran out (so RegularSpin forwards to EndFreeSpin) or auto spins continue,
            // and to Idle in all other cases; && binds tighter than ||.
            GameLogic.EndReSpin.Entered += () =>
            {
                EndReSpin?.Invoke(new ReSpins.End(_maxReSpinsQuantity, 0));

                if (currentResponse.CurrentFreeSpins > 0)
                    ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
                else if (previousResponse != null && previousResponse.CurrentFreeSpins > 0 && currentResponse.CurrentFreeSpins == 0 ||
                    _autoSpinsCount > 0 || _lastAutoSpin)
                        ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
                    else
                        ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
            };
        }

        /// <summary>
        /// Hook; by default it enters FreeSpin, which requests the first free spin.
        /// </summary>
        protected virtual void OnStartFreeSpinsEntered()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
        }
        
        protected virtual void OnStartReSpinsEntered()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.ReSpin);
        }

        /// <summary>
        /// The multiplier is raised by one before it is published, so a response value of 0 is
        /// shown as 1 and 2 as 3.
        /// </summary>
        protected void UpdateFreeSpinCount(int currentFreeSpins, int totalFreeSpins, int increasingFreeSpinMultiplier)
        {
            OnUpdateFreeSpinCount?.Invoke(new FreeSpins.UpdateCount(currentFreeSpins, totalFreeSpins, increasingFreeSpinMultiplier + 1));
        }

        /// <summary>
        /// Hook; by default each free or respin state asks for the next spin at once.
        /// </summary>
        protected virtual void OnFreeSpinEntered()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
        }

        protected virtual void OnReSpinEntered()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
        }

        protected virtual void CreateScatterAnimation()
        {
            GameLogic.NextProcessToScatter.Action = new LazyAction(() => _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
        }

        /// <summary>
        /// Announces the scatter with the visible reels. The flag is cleared when Scatter is left,
        /// so a later NextProcess pass for the same response is not sent back to Scatter.
        /// </summary>
        protected virtual void CreateScatterLogic()
        {
            GameLogic.Scatter.Entered += () =>
            {
                StartScatter?.Invoke(currentResponse.ViewReels);
            };

            GameLogic.ScatterToNextProcess.Triggered += arg =>
            {
                currentResponse.IsScatter = false;
            };
        }

        /// <summary>
        /// Counts spins granted by this response. For example, previous 0, current 10, total 10
        /// gives 10. Previous 3, current 8, total 12 gives 5 added, and since total is above
        /// current the result is 6. A gain of 1 or less, or a null response, gives 0.
        /// </summary>
        protected int CalculateFreeSpinsQuantity()
        {
            var freeSpinsQuantity = 0;

            if (currentResponse != null)
            {
                var previousCountFreeSpins = previousResponse?.CurrentFreeSpins ?? 0;
                var addedFreeSpins = currentResponse.CurrentFreeSpins - previousCountFreeSpins;
                if (addedFreeSpins > 1)
                {
                    freeSpinsQuantity = currentResponse.TotalFreeSpins > currentResponse.CurrentFreeSpins
                                             ? addedFreeSpins + 1
                                             : addedFreeSpins;
                }
            }

            return freeSpinsQuantity;
        }

        protected virtual void CreateBonusAnimation()
        {
            GameLogic.NextProcessToBonus.Action = new LazyAction(() => _behaviorProvider.BonusBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
        }

        /// <summary>
        /// BonusRecovery is raised when Bonus is reached from Idle, and Bonus when it is reached
        /// from NextProcess after a spin. Leaving Bonus clears IsBonus, so NextProcess moves past
        /// the bonus branch.
        /// </summary>
        protected virtual void CreateBonusLogic()
        {
            GameLogic.IdleToBonus.Finished += () => BonusRecovery?.Invoke();

            GameLogic.NextProcessToBonus.Finished += () => Bonus?.Invoke();

            GameLogic.BonusToNextProcess.Triggered += arg => currentResponse.IsBonus = false;
        }

        /// <summary>
        /// Recovered free and respin rounds resume with the normal start-spin animation of their
        /// mode.
        /// </summary>
        protected virtual void CreateFreeSpinRecoveryAnimation()
        {
            GameLogic.FreeSpinRecoveryToMakeRequest.Action = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.StartSpin());
        }

        protected virtual void CreateReSpinRecoveryAnimation()
        {
            GameLogic.ReSpinRecoveryToMakeRequest.Action = new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin());
        }

        /// <summary>
        /// Pending respins take priority over resuming free spins. With a maximum of 3, a count of
        /// 3 gives StartReSpin, 1 gives LastReSpin, 2 gives ReSpinRecovery, and 0 requests the next
        /// free spin.
        /// </summary>
        protected virtual void CreateFreeSpinRecoveryLogic()
        {
            GameLogic.FreeSpinRecovery.Entered += () =>
            {
                if (currentResponse.ReSpinCount > 0)
                {
                    if (currentResponse.ReSpinCount >= _maxReSpinsQuantity)
                    {
                        ReelsStates.GoTo(GameLogic, ReelsStates.StartReSpin);
                    }
                    else
                    {
                        ReelsStates.GoTo(GameLogic, currentResponse.ReSpinCount == 1 
                            ? ReelsStates.LastReSpin 
                            : ReelsStates.ReSpinRecovery);
                    }
                }
                else
                {
                    ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
                }
            };
        }

        protected virtual void CreateReSpinRecoveryLogic()
        {
            GameLogic.ReSpinRecovery.Entered += () =>
            {
                ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
            };
        }

        /// <summary>
        /// Attaches the core request/stop/route cycle, then the animations and the per-mode logic.
        /// </summary>
        protected override void CreateGameLogic()
        {
            GameLogic.MakeRequest.Entered += async () =>
            {
                if (DoSpinRequestAsync != null)
                {
                    // The old response is shifted before awaiting. If the request yields null, no
                    // transition is made and ExperienceMultiplierChanged is not raised.
                    previousResponse = currentResponse;
                    currentResponse = await DoSpinRequestAsync();
                    if (currentResponse != null)
                    {
                        ExperienceMultiplierChanged?.Invoke(currentResponse.ExperienceMultiplier);
                        ReelsStates.GoTo(GameLogic, ReelsStates.NextProcess);
                    }
                }
            };

            // Picks the stop animation by checking scatter first, then free spins, then respins,
            // then plain spins, so a response with several flags uses the first match. It then
            // waits for the reels to stop before NextProcess.
            GameLogic.MakeRequestToStoppingNextProcess.Triggered += arg =>
            {
                if (currentResponse.IsScatter)
                    GameLogic.Stopping.EnterAction = _behaviorProvider.ScatterBehavior.StopSpin(currentResponse.ViewReels);
                else if (currentResponse.CurrentFreeSpins > 0)
                    GameLogic.Stopping.EnterAction = _behaviorProvider.FreeSpinBehavior.StopSpin(currentResponse.ViewReels);
                else if (currentResponse.ReSpinCount > 0)
                    GameLogic.Stopping.EnterAction = _behaviorProvider.ReSpinBehavior.StopSpin(currentResponse.ViewReels);
                else
                    GameLogic.Stopping.EnterAction = _behaviorProvider.RegularSpinBehavior.StopSpin(currentResponse.ViewReels);

                PostEventAfterStopping(ReelsStates.NextProcess);
            };

            // Routing order: bonus, a PAYING or MINI_GAME scatter, active respins, respins just
            // ended, free spins, then a plain spin. OnSlotStop is raised after the transition has
            // been requested.
            GameLogic.NextProcess.Entered += () =>
            {
                if (currentResponse.IsBonus)
                {
                    OnBonusInResponse?.Invoke();

                    ReelsStates.GoTo(GameLogic, ReelsStates.Bonus);
                }
                else if (IsScatterGame(currentResponse))
                {
                    OnScatterInResponse?.Invoke();

                    ReelsStates.GoTo(GameLogic, ReelsStates.Scatter);
                }
                else if (currentResponse.ReSpinCount > 0)
                {
                    OnReSpinInResponse?.Invoke();

                    // With a maximum of 3, a count of 3 starts a respin round, while a lower count
                    // such as 2 goes to LastReSpin.
                    ReelsStates.GoTo(GameLogic, currentResponse.ReSpinCount >= _maxReSpinsQuantity
                                                    ? ReelsStates.StartReSpin
                                                    : ReelsStates.LastReSpin);
                }
                else if (previousResponse != null && previousResponse.ReSpinCount > 0 && currentResponse.ReSpinCount == 0)
                {
                    ReelsStates.GoTo(GameLogic, ReelsStates.EndReSpin);
                }
                else if (currentResponse.CurrentFreeSpins > 0)
                {
                    // IsScatter set together with free spins marks the spin that granted them, so
                    // it opens StartFreeSpin. Later free spins go straight to FreeSpin.
                    if (currentResponse.IsScatter)
                    {
                        OnFreeSpinInResponse?.Invoke();

                        ReelsStates.GoTo(GameLogic, ReelsStates.StartFreeSpin);
                    }
                    else
                        ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
                }
                else
                {
                    // A plain spin ended the final auto spin: report the count, clear the
                    // auto-spin fields and continue through RegularSpin, which now goes to Idle.
                    if (_lastAutoSpin)
                    {
                        AutoSpinsFinished?.Invoke(_autoSpinsCount);
                        _autoSpinsCount = 0;
                        _lastAutoSpin = false;
                    }

                    ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
                }

                OnSlotStop?.Invoke();
            };

            // Ending the stop animation when Stopping moves to Stop cuts the reel stop short.
            GameLogic.StoppingToStop.Triggered += (arg) =>
            {
                GameLogic.Stopping.EnterAction.End();
            };

            // Event += copies the subscribers present at this moment, so handlers added to
            // StartMakeRequest or EndMakeRequest later are not chained to the state.
            GameLogic.MakeRequest.Entering += StartMakeRequest;
            GameLogic.MakeRequest.Exited += EndMakeRequest;

            // Animations are set up first and the logic handlers second; the override points are
            // the virtual Create methods.
            CreateRegularSpinAnimation();
            CreateFreeSpinAnimation();
            CreateReSpinAnimation();
            CreateBonusAnimation();
            CreateScatterAnimation();
            CreateFreeSpinRecoveryAnimation();
            CreateReSpinRecoveryAnimation();

            CreateRegularSpinLogic();
            CreateAutoSpinAnimation();
            CreateFreeSpinLogic();
            CreateReSpinLogic();
            CreateBonusLogic();
            CreateScatterLogic();
            CreateFreeSpinRecoveryLogic();
            CreateReSpinRecoveryLogic();
            CreateEnterSlotLogic();
        }

        /// <summary>
        /// Removing before adding keeps a single IdleEntered subscription if this runs more than
        /// once.
        /// </summary>
        protected virtual void CreateEnterSlotLogic()
        {
            GameLogic.Idle.Entered -= IdleEntered;
            GameLogic.Idle.Entered += IdleEntered;
        }

        /// <summary>
        /// Raised on every entry to Idle. It is async void, so the state machine does not wait for
        /// EnterSlot subscribers.
        /// </summary>
        private async void IdleEntered()
        {
            var awaiter = new Awaiter();
            EnterSlot?.Invoke(awaiter);
            await awaiter;
        }

        /// <summary>
        /// Each strip set falls back down its chain: free-spin config, then regular, then static
        /// config, and finally the start-game strips when TransformSpinnedReels gets null.
        /// </summary>
        private void InitSpinnedReels()
        {
            _spinnedReels = TransformSpinnedReels(GameConfig.RegularSpinConfig.SpinedReels ?? GameConfig.StaticConfig.SpinedReels);
            _freeSpinReels = TransformSpinnedReels(GameConfig.FreeSpinConfig.SpinedReels ?? GameConfig.RegularSpinConfig.SpinedReels ?? GameConfig.StaticConfig.SpinedReels);
        }

        /// <summary>
        /// Transposes the arrays: output list i holds element i of every input array, cut to the
        /// shortest input. For example, {1,2,3},{4,5} gives [1,4],[2,5].
        /// </summary>
        private List<List<int>> TransformSpinnedReels(int[][] reels)
        {
            if (reels == null)
                return _startGameSpinnedReels;

            var spinnedReels = new List<List<int>>();

            var minReelSize = reels[0].Length;
            for (int i = 1; i < reels.Length; i++)
                if (minReelSize > reels[i].Length)
                    minReelSize = reels[i].Length;
            
            for (int i = 0; i < minReelSize; i++)
            {
                var reel = new List<int>();
                for (int j = 0; j < reels.Length; j++)
                    reel.Add(reels[j][i]);

                spinnedReels.Add(reel);
            }

            return spinnedReels;
        }

        /// <summary>
        /// Sends the new strips only when the mode changes, so entering StartFreeSpin again during
        /// free spins does not reset them.
        /// </summary>
        protected void SetSpinnedReels(bool isFreeSpin)
        {
            var state = isFreeSpin ? SpinnedReelsState.FreeSpin : SpinnedReelsState.RegularSpin;
            if (state == _spinnedReelsState)
                return;
            _spinnedReelsState = state;
            GameEnvironment.IconEnumerator.SetSpinedReels(isFreeSpin ? _freeSpinReels : _spinnedReels);
        }

        /// <summary>
        /// Order matters: the response and strips are set first, then the behaviors, then the game.
        /// The machine is restarted, and the bonus, scatter, free-spin and respin checks run last
        /// in that order, each possibly requesting a transition.
        /// </summary>
        public virtual void StartGame(GameEnvironment environment, StartGameResponse startGameResponse)
        {
            currentResponse = startGameResponse.SpinResponse;

            environment.IconEnumerator.SetInitialReels(startGameResponse.InitialReels);

            _startGameSpinnedReels = startGameResponse.SpinedReels;
            InitSpinnedReels();
            // Setting the state directly means a game recovered into free spins already has the
            // free strips, so the next SetSpinnedReels(true) does nothing.
            _spinnedReelsState = startGameResponse.CurrentFreeSpins > 0 ? SpinnedReelsState.FreeSpin : SpinnedReelsState.RegularSpin;
            environment.IconEnumerator.SetSpinedReels(startGameResponse.CurrentFreeSpins > 0 ? _freeSpinReels : _spinnedReels);

            var slotBehaviorFactory = new SlotBehaviorFactory(environment, GameConfig);

            _behaviorProvider = new SlotBehaviorProvider
                                {
                                    RegularSpinBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.RegularSpinBehaviorDescription),
                                    FreeSpinBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.FreeSpinBehaviorDescription),
                                    ReSpinBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.ReSpinBehaviorDescription),
                                    AutoSpinBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.AutoSpinBehaviorDescription),
                                    ScatterBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.ScatterBehaviorDescription),
                                    BonusBehavior = slotBehaviorFactory.CreateBehavior(environment.BehaviorDescriptionProvider.BonusBehaviorDescription)
                                };

            CreateGame(environment);

            // Stop and then Start reset the machine before the recovery jumps below.
            GameLogic.StateMachine.Stop();
            GameLogic.StateMachine.Start();

            if (startGameResponse.HasBonus)
            {
                BonusOnStartGame();
            }

            if (currentResponse.IsScatter)
            {
                ScatterOnStartGame(currentResponse.miniGameId);
            }

            if (startGameResponse.CurrentFreeSpins > 0)
            {
                FreeSpinsOnStartGame();
            }

            if (currentResponse.ReSpinCount > 0)
            {
                ReSpinsOnStartGame();
            }
        }

        /// <summary>
        /// A full respin count restarts the round with no recovery event. A lower count first
        /// raises ReSpinRecovery, then goes to LastReSpin for 1 or to ReSpinRecovery otherwise.
        /// </summary>
        protected virtual void ReSpinsOnStartGame()
        {
            if (currentResponse.ReSpinCount >= _maxReSpinsQuantity)
            {
                ReelsStates.GoTo(GameLogic, ReelsStates.StartReSpin);
            }
            else
            {
                ReSpinRecovery?.Invoke(new ReSpins.Recovery(_maxReSpinsQuantity, currentResponse.ReSpinCount));

                ReelsStates.GoTo(GameLogic, currentResponse.ReSpinCount == 1 ? ReelsStates.LastReSpin : ReelsStates.ReSpinRecovery);
            }
        }

        /// <summary>
        /// The state is entered before the recovery event and the counter update are raised, so
        /// FreeSpinRecovery's entry routing runs first.
        /// </summary>
        protected virtual void FreeSpinsOnStartGame()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpinRecovery);
            FreeSpinRecovery?.Invoke(new FreeSpins.Recovery(currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.FreeSpinsAmount, currentResponse.freeSpinModeId, currentResponse.IncreasingFreeSpinMultiplier));
            UpdateFreeSpinCount(currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.IncreasingFreeSpinMultiplier);
        }

        /// <summary>
        /// Only the PAYING and MINI_GAME scatter types go to the Scatter state; other scatters with
        /// free spins go to StartFreeSpin.
        /// </summary>
        protected virtual bool IsScatterGame(SpinResponse response)
        {
            List<string> names = new List<string>() { "PAYING", "MINI_GAME" };
            return currentResponse.IsScatter && names.Contains(currentResponse.ScatterType);
        }

        protected virtual void ScatterOnStartGame(int miniGameId)
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.Scatter);
        }

        protected virtual void BonusOnStartGame()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.Bonus);
        }

        public virtual void DoSpin()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
        }

        /// <summary>
        /// Sets the counter and raises AutoSpinsStarted, then uses up the first spin at once. For
        /// example, a count of 1 gives AutoSpin(1), count 0, and marks it as the last.
        /// </summary>
        public virtual void StartAutoSpin(long count)
        {
            _lastAutoSpin = false;
            _autoSpinsCount = count;

            AutoSpinsStarted?.Invoke(_autoSpinsCount);

            DoAutoSpin();
        }

        /// <summary>
        /// Marks the current spin as the last. While stopping, it forces the stop only when the
        /// transition has no action. In AutoSpin it finishes at once. In any other state, the flag
        /// takes effect when the spin ends.
        /// </summary>
        public virtual void StopAutoSpin()
        {
            _lastAutoSpin = true;

            if (ReelsStates.ActiveStateIs(GameLogic, ReelsStates.Stopping))
            {
                if (GameLogic.MakeRequestToStoppingNextProcess.Action == null)
                    DoStop();
            }
            else if (ReelsStates.ActiveStateIs(GameLogic, ReelsStates.AutoSpin))
            {
                AutoSpinsFinished?.Invoke(_autoSpinsCount);
                _autoSpinsCount = 0;
                _lastAutoSpin = false;

                ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
            }
        }

        public virtual void DoStop()
        {
            ReelsStates.GoTo(GameLogic, ReelsStates.Stop);
        }

        /// <summary>
        /// Forwards the frame time to the reel engine, and does nothing while there is no
        /// environment.
        /// </summary>
        public virtual void Update(GameTime time)
        {
            ReelEngine?.Update(time);
        }
    }
}
