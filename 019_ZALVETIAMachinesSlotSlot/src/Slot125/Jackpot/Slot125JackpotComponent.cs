using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.ShiftedCounter;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot
{
    /// <summary>
    /// Machine 125's jackpot panel, on which the machines of its family build theirs (142, 163, 174, 200): each jackpot
    /// (a progressive the server tells by id) shows its value, its prize pool and the bet times its total bet multiplier,
    /// on a shifted counter (the counter holder's cells, clones of its sample text). The values are drawn at the start,
    /// drawn again when the bet changes, and counted up from the last value shown (at most the config's counting delta) on
    /// each spin's request. Scene names (a reading of the shifted counter's other user, 200's value animator): the holder
    /// "jackpot", in it each jackpot's "jackpot_N" (from 0) with its "symbol_holder" and sample "symbol_txt" (invented).
    /// </summary>
    internal class Slot125JackpotComponent : SlotComponent, IRunnerComponent, IListener<BetChanged>, IListener<ReelsEngine.EventArgs.FreeSpins.Start>
    {
        private const int DigitsBufferSize = 50;

        /// <summary>Whether a response is a free spin's (174's panel plays its flights in free spins only).</summary>
        protected readonly IActivityEngineDetector _freeSpinDetector = new FreeSpinsActivityEngineDetector();

        protected readonly IJackpotConfig _jackpotConfig;
        private readonly int[] _jackpotProgressiveIds;
        protected JackpotItem[] _jackpotItems;
        protected GameComponent _jackpotHolder;
        private ActionActivator _actionActivator;

        /// <summary>Jackpots of the progressives 1 to the count.</summary>
        public Slot125JackpotComponent(int jackpotsCount, IJackpotConfig slotConfig)
            : this(Enumerable.Range(1, jackpotsCount).ToArray(), slotConfig)
        {
        }

        public Slot125JackpotComponent(int[] jackpotProgressiveIds, IJackpotConfig slotConfig)
        {
            _jackpotProgressiveIds = jackpotProgressiveIds;
            _jackpotConfig = slotConfig;
        }

        protected virtual string JackpotsHolderName => "jackpot";

        public override void Initialize()
        {
            base.Initialize();
            _jackpotHolder = MachineEnvironment.SlotScene.FindById<GameComponent>(JackpotsHolderName);
            var cellPropsProvider = GetCellPropsProvider();
            _jackpotItems = _jackpotProgressiveIds.Select((id, index) =>
            {
                var jackpotHolder = _jackpotHolder.FindById<GameComponent>($"jackpot_{index}");
                var sample = jackpotHolder.FindById<GameComponent>("symbol_txt");
                var line = GetCountingLine(cellPropsProvider, jackpotHolder, jackpotHolder.FindById<GameComponent>("symbol_holder"), sample);
                // The sample only lends its font and size to the cells.
                sample.Visible = false;
                return new JackpotItem { ProgressiveId = id, CountingLine = line };
            }).ToArray();
            _actionActivator = new ActionActivator(MachineEnvironment.Game.FramePulse) { Action = new EmptyIntervalAction(0) };
            MachineEnvironment.SlotScene.ActiveChanged += OnActiveChanged;
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
            GameStateMachine.EndFreeSpinToIdle.Triggered += OnFreeSpinsEnded;
            MachineEnvironment.EventAggregator.AddListener(this);
            InitializeFreeSpinsButtons();
        }

        /// <summary>
        /// The hook for machine 125's free spins' buttons on the panel (163 and 200 have none); 125's buttons stand in no
        /// file, so the panel sets up none.
        /// </summary>
        protected virtual void InitializeFreeSpinsButtons()
        {
        }

        /// <summary>The hook for the panel's button (163 overrides it to do nothing); no file gives the panel a button.</summary>
        protected virtual void OnJackpotPanelButtonClicked()
        {
        }

        public override void Unsubscribe()
        {
            if (_actionActivator != null)
            {
                MachineEnvironment.SlotScene.ActiveChanged -= OnActiveChanged;
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
                GameStateMachine.EndFreeSpinToIdle.Triggered -= OnFreeSpinsEnded;
                MachineEnvironment.EventAggregator.RemoveListener(this);
            }

            base.Unsubscribe();
        }

        public override void Deinitialize()
        {
            _actionActivator?.Stop();
            base.Deinitialize();
        }

        /// <summary>The cells' layout by character (the machines narrow their '1').</summary>
        protected virtual CellPropsProvider GetCellPropsProvider()
        {
            return new CellPropsProvider();
        }

        protected virtual LineCells GetCountingLine(CellPropsProvider cellPropsProvider, GameComponent jpHolder,
            GameComponent counterHolder, GameComponent sample)
        {
            return new LineCells(counterHolder.GetSize(), sample.GetSize(), _jackpotConfig.JackpotShiftDuration,
                GetClonedTexts(sample, counterHolder, DigitsBufferSize), cellPropsProvider);
        }

        /// <summary>That many texts in the sample's font and size, added to the holder.</summary>
        protected IEnumerable<GameComponent> GetClonedTexts(GameComponent sample, GameComponent holder, int count)
        {
            return Enumerable.Range(0, count).Select(_ =>
            {
                GameComponent text = sample is BitmapTextNode
                    ? new BitmapTextNode(sample.Game, sample.GetTextContentManager())
                    : new BitmapTextSceneObject(sample.Game, sample.GetTextContentManager());
                text.SetTextFontName(sample.GetTextFontName());
                text.SetSize(sample.GetSize());
                holder.AddChild(text);
                return text;
            }).ToList();
        }

        protected virtual void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            ParseProgressiveStates(current, true);
            UpdateJackpots(false);
            StartJackpotsAnimations(true);
        }

        protected virtual void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (current == null)
                return;
            ParseProgressiveStates(current);
            UpdateJackpots(true);
            StartJackpotsAnimations();
        }

        public virtual void Handle(BetChanged message)
        {
            UpdateJackpots(false);
            StartJackpotsAnimations(true);
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.Start message)
        {
            OnFreeSpinsStarted(message.TotalFreeSpins);
        }

        /// <summary>The hook for machine 125's free spins' buttons as free spins start, with their count (200 has none).</summary>
        protected virtual void OnFreeSpinsStarted(int count)
        {
        }

        /// <summary>The hook for the panel as free spins end (174's goes back to its base game's look).</summary>
        protected virtual void OnFreeSpinsEnded(Event e)
        {
        }

        /// <summary>The panel's part of a spin's end, which the game runs after each stop (125's panel plays none; 174's flights).</summary>
        public virtual void Run(Awaiter<bool> awaiter = null)
        {
        }

        /// <summary>Each jackpot's prize pool and total bet multiplier from its progressive's state, where the response tells it.</summary>
        protected virtual void ParseProgressiveStates(SpinResponse spinResult, bool onStart = false)
        {
            if (!(spinResult?.ProgressiveStates is List<ProgressiveState> states))
                return;
            foreach (var item in _jackpotItems)
            {
                var state = states.FirstOrDefault(s => s.id == item.ProgressiveId);
                if (state == null)
                    continue;
                item.PrizePool = state.coinsPrizePool;
                item.TotalBetMultiplier = state.GetTotalBetMultiplier();
            }
        }

        /// <summary>
        /// Each jackpot's new value; on a spin its count starts from the value shown, at most the counting delta below the
        /// new one (else the value is drawn at once).
        /// </summary>
        protected virtual void UpdateJackpots(bool onSpin)
        {
            for (var index = 0; index < _jackpotItems.Length; index++)
            {
                var item = _jackpotItems[index];
                item.CurValue = GetJackpotValue(index, item.PrizePool, item.TotalBetMultiplier);
                if (!onSpin || item.CurValue < item.PrevValue)
                    item.PrevValue = item.CurValue;
                else if (item.CurValue - item.PrevValue > _jackpotConfig.JackpotCountingDelta)
                    item.PrevValue = item.CurValue - _jackpotConfig.JackpotCountingDelta;
            }
        }

        protected virtual double GetJackpotValue(int jackpotIndex, double prizePool, double totalBetMultiplier)
        {
            return prizePool + GetBet() * totalBetMultiplier;
        }

        /// <summary>The bet the jackpots' multipliers multiply: the total bet.</summary>
        protected virtual double GetBet()
        {
            return MachineEnvironment.BetManager.TotalFeatureValue;
        }

        /// <summary>Shows the jackpots' values, drawn at once or counted up (a running count ends first).</summary>
        protected virtual void StartJackpotsAnimations(bool doNotCount = false)
        {
            _actionActivator.End();
            _actionActivator.Action = new ParallelInterval(_jackpotItems
                .Select((item, index) => GetJackpotShiftAction(item.CountingLine, index, item.CurValue, doNotCount)).ToList());
            _actionActivator.Start();
        }

        /// <summary>The jackpot's counter to the prize: one shift, or one shift a unit from the value shown.</summary>
        protected virtual AbstractIntervalAction GetJackpotShiftAction(LineCells countingLine, int jackpotIndex, double prize, bool doNotCount)
        {
            var item = _jackpotItems[jackpotIndex];
            if (doNotCount || prize <= item.PrevValue)
            {
                item.PrevValue = prize;
                return countingLine.GetShiftAction(prize);
            }

            var from = item.PrevValue;
            var shift = new MultipleFactoredLazyAction(() => countingLine.GetShiftAction(from));
            shift.Done += () => item.PrevValue = from++;
            return new RepeatInterval(shift, (int)(prize - from) + 1);
        }

        protected virtual void OnActiveChanged(GameComponent pulser)
        {
            _actionActivator.Pause = !pulser.Active;
        }

        protected internal class JackpotItem
        {
            public int ProgressiveId;
            public LineCells CountingLine;
            public double PrizePool;
            public double TotalBetMultiplier;
            public double PrevValue;
            public double CurValue;
        }
    }
}
