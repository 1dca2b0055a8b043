using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGamePluginWithIdleTimer : MiniGamePluginWithIdleTimer<BonusLevelResponse>
    {
        public MiniGamePluginWithIdleTimer(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, int itemsCount, SlotsGame game)
            : base(gameId, subGameId, gameService, startParams, itemsCount, game)
        {
        }
    }

    /// <summary>
    /// A pick game whose items not picked yet play an idle animation, one at a time, after the
    /// player has done nothing for a while (a random time between the min and max intervals).
    /// </summary>
    public class MiniGamePluginWithIdleTimer<TResponse> : MiniGamePluginV3<TResponse> where TResponse : BonusLevelResponse
    {
        public const string IdleItemKey = "IdleId";
        public const string IdleAnimationKey = "idleAnimation";

        /// <summary>The items that can still be picked, by index.</summary>
        protected readonly List<int> _notSelectedItems;

        private readonly Random _random = new Random();
        private SlotsGame _timerGame;
        private int _timerVersion;

        public MiniGamePluginWithIdleTimer(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, int itemsCount, SlotsGame game)
            : base(gameId, subGameId, gameService, startParams, game)
        {
            _notSelectedItems = Enumerable.Range(0, itemsCount).ToList();
        }

        protected virtual int IdleAnimationMinInterval => 5000;

        protected virtual int IdleAnimationMaxInterval => 8000;

        /// <summary>The ids of the idle animations an item may play.</summary>
        protected virtual string[] IdleAnimationsIds()
        {
            return new[] { "idle" };
        }

        /// <summary>Starts counting the player's idle time on the game's clock.</summary>
        protected void CreateIdleTimer(SlotsGame game)
        {
            _timerGame = game;
        }

        public override void Start()
        {
            base.Start();
            if (_timerGame == null)
            {
                CreateIdleTimer(SlotsGame);
            }
            RestartTimer();
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            RestartTimer();
            base.OnUserSelection(sender, e);
        }

        /// <summary>No idle animation plays any more.</summary>
        protected void StopTimer()
        {
            _timerVersion++;
            _timerGame = null;
        }

        private async void RestartTimer()
        {
            if (_timerGame == null)
            {
                return;
            }
            int version = ++_timerVersion;
            int min = IdleAnimationMinInterval;
            int delay = _random.Next(min, Math.Max(min, IdleAnimationMaxInterval) + 1);
            // A game without an interval (196's wheels where its config gives none) plays no idle animation.
            if (delay <= 0)
            {
                return;
            }
            await Task.Delay(delay);
            if (version != _timerVersion || IsDisposed)
            {
                return;
            }
            RunIdleAnimation();
            RestartTimer();
        }

        /// <summary>One item not picked yet plays one of the idle animations.</summary>
        protected virtual void RunIdleAnimation()
        {
            ProceedIdleMessage();
        }

        /// <summary>
        /// The idle message: skipped while the engine is busy or once every item is picked; it
        /// names a random item not picked yet (IdleId) and one of the idle animations.
        /// </summary>
        protected virtual void ProceedIdleMessage()
        {
            if (MiniGameEngine == null || MiniGameEngine.IsBusy || _notSelectedItems.Count == 0)
            {
                return;
            }
            var message = new RoundMessage(MessageResult.IdleReelAnimation) { Picks = _notSelectedItems.Count };
            message.SetValue(IdleItemKey, _notSelectedItems[_random.Next(_notSelectedItems.Count)]);
            var ids = IdleAnimationsIds();
            if (ids.Length > 0)
            {
                message.SetValue(IdleAnimationKey, ids[_random.Next(ids.Length)]);
            }
            MiniGameEngine.ProceedMessage(message, false);
        }

        public override void Dispose()
        {
            StopTimer();
            base.Dispose();
        }
    }
}
