/*
 * Animates two hotspot boxes from the slot scene and single icons on reel engine 0. Initialize
 * must run first: it looks up both boxes, takes the longer of their loop-state durations as the
 * highlight length, posts the static state and raises both boxes above their initial draw order.
 * The other methods post state-machine events to the boxes, move their draw order between its
 * initial and raised values, or start named animations on force-stopped icons. HighlightBothAsync
 * and WinIcon return delays that match the animation length.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public class Slot200HotspotAnimationComponent : SlotComponent, IHotspotAnimation
    {
        private ReelEngine _reelEngine;

        /// <summary>
        /// The Put…Top methods add this raise to a box's initial draw order; the Put…Bottom methods
        /// remove it.
        /// </summary>
        private const int DrawOrderOffset = 10;
        private const string LandingStateName = "landing";
        /// <summary>
        /// This state's duration, taken from both boxes, sets how long HighlightBothAsync waits.
        /// </summary>
        private const string LandedStateName = "loop";
        private const string InvisibleStateName = "blank";

        private AbstractNode _leftBox;
        private AbstractNode _rightBox;
        private int _leftInitialDrawOrder;
        private int _rightInitialDrawOrder;
        private int _effectLengthMls;

        public override void Initialize()
        {
            base.Initialize();
            _reelEngine = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[0];
            _leftBox = MachineEnvironment.SlotScene.FindById<AbstractNode>("hotspot_left");
            _rightBox = MachineEnvironment.SlotScene.FindById<AbstractNode>("hotspot_right");
            // Example: durations of 1200.7 and 900 give 1200, because the cast truncates.
            // HighlightBothAsync later uses this value as milliseconds.
            _effectLengthMls = (int)Math.Max(_leftBox.FindStateDuration(LandedStateName), _rightBox.FindStateDuration(LandedStateName));
            _leftBox.PostStateMachineEvent("static");
            _rightBox.PostStateMachineEvent("static");
            // Captured before PutLeftTop and PutRightTop change them, so the Bottom methods can
            // restore the original order.
            _leftInitialDrawOrder = _leftBox.DrawOrder;
            _rightInitialDrawOrder = _rightBox.DrawOrder;
            PutLeftTop();
            PutRightTop();
        }

        public void LandFirstSpot()
        {
            _leftBox.PostStateMachineEvent(LandingStateName);
        }

        public void LandSecondSpot()
        {
            _rightBox.PostStateMachineEvent(LandingStateName);
        }

        public void ResetSpots()
        {
            _leftBox.PostStateMachineEvent("static");
            _rightBox.PostStateMachineEvent("static");
        }

        public void PutLeftTop()
        {
            _leftBox.DrawOrder = _leftInitialDrawOrder + DrawOrderOffset;
        }

        public void PutLeftBottom()
        {
            _leftBox.DrawOrder = _leftInitialDrawOrder;
        }

        public void PutRightTop()
        {
            _rightBox.DrawOrder = _rightInitialDrawOrder + DrawOrderOffset;
        }

        public void PutRightBottom()
        {
            _rightBox.DrawOrder = _rightInitialDrawOrder;
        }

        public Task HighlightBothAsync()
        {
            _leftBox.PostStateMachineEvent(LandedStateName);
            _rightBox.PostStateMachineEvent(LandedStateName);
            return Task.Delay(_effectLengthMls);
        }

        public void MakeBothStatic()
        {
            _leftBox.PostStateMachineEvent("static");
            _rightBox.PostStateMachineEvent("static");
        }

        public void HideBoth()
        {
            _leftBox.PostStateMachineEvent(InvisibleStateName);
            _rightBox.PostStateMachineEvent(InvisibleStateName);
        }

        public void LandIcon(int reelIndex, int lineIndex)
        {
            var icon = _reelEngine.GetForceStopedEntity(reelIndex, lineIndex);
            _reelEngine.StartAnimation(icon, "anticipation", null);
        }

        public Task WinIcon(int reelIndex, int lineIndex)
        {
            var icon = _reelEngine.GetForceStopedEntity(reelIndex, lineIndex);
            _reelEngine.StartAnimation(icon, "anim", null);
            // The icon's drawable index selects its icon model. The "anim" state duration of that
            // model's first child becomes the delay, so the task completes when the win animation
            // is expected to end.
            Evtero.Entities.Index idx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var noderef = icon.Get<int>(idx);
            return Task.Delay((int)ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(((ReelsEngine.BaseGame.GameEnvironment)MachineEnvironment).IconModel.Icon(noderef, true, 0))[0].FindStateDuration("anim"));
        }
    }
}
