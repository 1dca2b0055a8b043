/*
 * Base for touch areas over the reels that pick a cheat outcome. A tap is turned into a reel
 * column by the subclass's GetReelIndex and then into a cheat kind that is stored in LastCheat.
 * Swipes and long touches are only passed on through the Swipe and LongTouch events. Subclasses
 * set _minReelSizeHeight and feed touches to ProcessTouch along with their engine index.
 */
using System;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using ApiRequests = Slots.Common.Network.ApiRequests.ApiRequest;
using V3Node = Evtero.Scene.V3.AbstractNode;

namespace ZALVETIA.Machines.Slot.CheatArea
{
    public abstract partial class AbstractCheatArea : SceneObject
    {
        /// <summary>
        /// Only written here, by each tap; it keeps the last choice until the next tap.
        /// </summary>
        public Slots.Common.Network.ApiRequests.ApiRequest.Cheat LastCheat { get; set; }

        /// <summary>
        /// Stays 0 unless a subclass sets it.
        /// </summary>
        protected int _minReelSizeHeight;
        protected readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// with no listeners.
        /// </summary>
        public event Action Swipe = () => { };
        public event Action LongTouch = () => { };

        protected AbstractCheatArea(Game game, IEventAggregator eventAggregator) : base(game)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Columns 0 to 4 give Line, Scatter, Wild, Bonus and FreeSpin in that order. Any other
        /// index, negative or 5 and up, gives NoLoss.
        /// </summary>
        protected static ApiRequests.Cheat GetCheat(int reelIndex)
        {
            switch (reelIndex)
            {
                case 0: return ApiRequests.Cheat.Line;
                case 1: return ApiRequests.Cheat.Scatter;
                case 2: return ApiRequests.Cheat.Wild;
                case 3: return ApiRequests.Cheat.Bonus;
                case 4: return ApiRequests.Cheat.FreeSpin;
                default: return ApiRequests.Cheat.NoLoss;
            }
        }

        /// <summary>
        /// Has to map a touch on the given engine to a reel column; the value then goes straight to
        /// GetCheat.
        /// </summary>
        protected abstract int GetReelIndex(int engine, Touch touch);

        /// <summary>
        /// A swipe or a long touch is told to the listeners; a tap picks the outcome of the touched
        /// reel column.
        /// </summary>
        protected void ProcessTouch(int engine, AbstractTouchEvent e)
        {
            switch (e)
            {
                case SwipeEvent _:
                    Swipe();
                    break;
                case LongTouchEvent _:
                    LongTouch();
                    break;
                case TapEvent tap:
                    // Any touch event of another type falls through the switch and is ignored.
                    OnActivateCheat(engine, tap.Touch);
                    break;
            }
        }

        private void OnActivateCheat(int engine, Touch touch)
        {
            LastCheat = GetCheat(GetReelIndex(engine, touch));
        }
    }
}
