using System.Threading.Tasks;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.Machines;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.StartBonus;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Starts the bonus game when the reels land on it (or when the slot opens in an unfinished one): asks the host
    /// to play the mini game (OnBonus, with the round, lines and bet it starts with), waits until the host releases
    /// the awaiter, tells that the bonus finished and lets the reels go on.
    /// </summary>
    public class StartBonusComponent : SlotComponent, IBonusGameLauncher
    {
        protected readonly bool _isClearScreen;

        private BaseReelsGame _reelsGame;

        public StartBonusComponent(bool isClearScreen = true)
        {
            _isClearScreen = isClearScreen;
        }

        protected GameFeatureManager _gameFeatureManager => MachineEnvironment.BetManager;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.Bonus += OnBonus;
            _reelsGame.BonusRecovery += OnBonusRecovery;
        }

        public override void Unsubscribe()
        {
            _reelsGame.Bonus -= OnBonus;
            _reelsGame.BonusRecovery -= OnBonusRecovery;
            base.Unsubscribe();
        }

        protected virtual async void OnBonus()
        {
            await StartBonusAsync(false);
        }

        protected virtual async void OnBonusRecovery()
        {
            await StartBonusAsync(true);
        }

        /// <summary>The bonus the spin chose, started as a feature asks for it (machine 212's board).</summary>
        Task IBonusGameLauncher.StartBonusAsync() => StartBonusAsync(false);

        protected virtual async Task StartBonusAsync(bool isRestored, int bonusId = -1)
        {
            var awaiter = new Awaiter<bool>(true);
            awaiter.AddRef();
            var startParams = GetStartParams(isRestored, bonusId);
            MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.OnBonus(awaiter, startParams) { GameScene = MachineEnvironment.GameScene });
            await awaiter;
            MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.BonusFinished
            {
                BonusId = startParams.StartRound,
            });
            ResumeSlot(awaiter.Result);
        }

        /// <summary>The machine's bonus starts at the room the spin chose (the given one where a machine picks it), with the lines and bet played.</summary>
        protected virtual MinigameStartParams GetStartParams(bool isRestored, int bonusId = -1)
        {
            return new MinigameStartParams
            {
                SubGameId = MachineEnvironment.GameInfo.gameSubTypeId,
                IsRestored = isRestored,
                ClearScreen = _isClearScreen,
                StartRound = bonusId >= 0 ? bonusId : SpinResult?.bonusChoosenRoom ?? 0,
                LinesCount = _gameFeatureManager?.LinesCount ?? 0,
                Bet = _gameFeatureManager?.Feature,
                SceneVersion = MachineEnvironment.SlotParams.SceneVersion,
                ShowFooter = MachineEnvironment.SlotParams.ShowFooterInMiniGame
            };
        }

        /// <summary>The reels leave the bonus for what comes after the spin; a bonus that ended the game leaves them where they are.</summary>
        protected virtual void ResumeSlot(bool isResume)
        {
            if (isResume)
            {
                MachineEnvironment.GameLogic.GoTo(ReelsStates.NextProcess);
            }
        }
    }
}
