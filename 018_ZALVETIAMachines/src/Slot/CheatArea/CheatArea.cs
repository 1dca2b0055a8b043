/*
 * Single-engine cheat area: one touchable rectangle, as wide as all reels together and one reel
 * high, that passes every touch to ProcessTouch as engine 0. The tapped column comes from the
 * touch point in local space divided by the reel width.
 */
using Evtero;
using Evtero.Components;
using Evtero.Input;
using Evtero.Models;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ApiRequests = Slots.Common.Network.ApiRequests.ApiRequest;

namespace ZALVETIA.Machines.Slot.CheatArea
{
    public class CheatArea : AbstractCheatArea
    {
        private Size _reelSize;
        private readonly int _reelsCount;

        public CheatArea(Game game, Size reelSize, int reelsCount, IEventAggregator eventAggregator)
            : base(game, eventAggregator)
        {
            _reelSize = reelSize;
            _reelsCount = reelsCount;
            // Here the minimum reel height is simply the one reel height given.
            _minReelSizeHeight = reelSize.Height;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            TouchableArea = new Rectangle(0, 0, _reelSize.Width*_reelsCount, _reelSize.Height);
            IsTouchable = true;
            // Subscribed in OnInitialize and removed in OnDeinitialize, so touches count only
            // while the area is initialized.
            TouchEvent += DoSwipeTouch;
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            TouchEvent -= DoSwipeTouch;
        }

        private void DoSwipeTouch(GameComponent obj, Evtero.Events.AbstractTouchEvent e)
        {
            ProcessTouch(0, e);
        }

        protected override int GetReelIndex(int engine, Touch touch)
        {
            // The touch is moved into this object's local space first, so the area's scene
            // position and scale don't change the column.
            Vector2D localPoint = TransformModel.InvertTransformVector(new Vector2D(touch.Location.X, touch.Location.Y));
            // The cast truncates toward zero. With reels 200 wide, local x 450 gives column 2
            // (Wild), and x -50 gives 0 (Line).
            return (int) (localPoint.X/_reelSize.Width);
        }
    }
}
