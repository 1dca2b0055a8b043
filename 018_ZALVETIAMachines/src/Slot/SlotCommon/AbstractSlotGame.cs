using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using ZALVETIA.Machines.Slot.Preloader;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Base of a slot game: the scene object a reels game is played in, with the token its loading and requests
    /// are cancelled with when the slot is left.
    /// </summary>
    public abstract class AbstractSlotGame<TReelsGame> : SceneObject, IAbstractSlotGame where TReelsGame : BaseReelsGame
    {
        protected AbstractSlotGame(SlotsGame game, TReelsGame reelsGame) : base(game)
        {
            ReelsGame = reelsGame;
        }

        public TReelsGame ReelsGame { get; }

        public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        public abstract int SubGameId { get; }

        /// <summary>The scene the plugin screen shows: the slot game itself.</summary>
        public GameComponent Scene => this;

        /// <summary>A paused slot is inactive while something covers it.</summary>
        public virtual void Pause(bool pause)
        {
            Active = !pause;
        }

        public virtual bool OnNavigateBack()
        {
            return false;
        }

        /// <summary>The player can't pay what the slot asks: the host shows its out-of-coins popup and releases the awaiter when it closes.</summary>
        public event Action<Awaiter> OutOfCoins;

        /// <summary>Hands the slot's out-of-coins popup to the host; with no host listening, the slot goes on at once.</summary>
        public void ShowOutOfCoins(Awaiter awaiter)
        {
            if (OutOfCoins != null)
                OutOfCoins(awaiter);
            else
                awaiter?.Release();
        }

        public abstract AbstractPreloaderControl GetPreloader();

        public Task LoadAsync(CancellationToken cancellationToken)
        {
            return LoadScene(cancellationToken);
        }

        protected abstract Task LoadScene(CancellationToken cancellationToken);
    }
}
