using System;
using System.Collections.Generic;
using Evtero.Components;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Scatter
{
    /// <summary>
    /// A game that a scatter component plays over the reels: made from the spin's view (Create), played
    /// (Start), and ended with the win it brought (Ended).
    /// </summary>
    public abstract class AbstractScatterGame
    {
        /// <summary>Raised once the game is over, with the win it showed.</summary>
        public event Action<long> Ended;

        /// <summary>The game's scene, made by Create.</summary>
        public GameComponent Scene { get; protected set; }

        /// <summary>Makes the game's scene over the view's icons of the scatter's id (viewReels reel by reel).</summary>
        public abstract void Create(IReadOnlyList<List<int>> viewReels, int scatterId, IResourceFactory resourceFactory, string nameScene);

        /// <summary>Plays the game for the scatter's win.</summary>
        public abstract void Start(long win);

        protected void OnEnded(long win)
        {
            Ended?.Invoke(win);
        }
    }
}
