/*
 * Abstract wheel control that drives a WheelController over its scene transform and maps the
 * controller's angles to segment ids through the subclass's SegmentAngle map. SpinWheel subscribes
 * to the controller's events and starts rotation, and StopWheel asks the controller to stop at a
 * segment's mapped angle. Each new segment plays a sound and raises WheelSegmentChanged. On stop,
 * the handlers are removed, WheelRotationStopped is raised and the controller is reinitialized for
 * the next spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common.Exceptions;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel
{
    public abstract class InfinityChallengeWheelUiControlBase : Slots.Common.Screen.UiControl
    {
        private WheelController _wheelController;

        public event Action<int> WheelSegmentChanged;
        public event Action WheelRotationStopped;

        protected abstract IDictionary<int, float> SegmentAngle { get; set; }
        
        public abstract AbstractNode RootNode { get; }

        protected InfinityChallengeWheelUiControlBase(AbstractNode node)
            : base(node) {}

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            
            if (!disposing) {
                return;
            }
            
            // Handlers are removed only when a controller exists. They may already be gone after a
            // finished spin.
            if (_wheelController != null) {
                _wheelController.WheelStopped -= WheelStopped;
                _wheelController.NewSegment -= NewWheelSegment;
            }
            _wheelController?.Dispose();
        }

        protected override void OnInitialize() {
            base.OnInitialize();
            // SegmentAngle has to be non-null and filled when this runs, because its count sets
            // the controller's segment count.
            _wheelController = new WheelController(Game, _sceneObject.TransformModel, SegmentAngle.Count, WheelDirection.Left);
        }

        protected override void InitializeComponents() {
            base.InitializeComponents();
            AddSegments();
        }

        protected abstract void AddSegments();

        protected abstract void PlayWheelSound();

        public void StopWheel(int targetSegmentId, bool isStoppedByButton) {
            StopRotateWheel(targetSegmentId, isStoppedByButton);
        }

        private void NewWheelSegment(float angle) {
            PlayWheelSound();
            // The reported angle is mirrored to 360 minus itself before the lookup, so 90 becomes
            // 270.
            WheelSegmentChanged?.Invoke(GetTargetId(360 - angle));
        }

        private void StartRotateWheel() {
            // Handlers are attached for each spin and detached in WheelStopped, so SpinWheel
            // should not be called again before the wheel stops.
            _wheelController.WheelStopped += WheelStopped;
            _wheelController.NewSegment += NewWheelSegment;
            _wheelController.Run();
            _wheelController.StartRotationWheel();
        }

        private void WheelStopped() {
            _wheelController.WheelStopped -= WheelStopped;
            _wheelController.NewSegment -= NewWheelSegment;
            WheelRotationStopped?.Invoke();
            // Reinitialize runs only after WheelRotationStopped listeners have been notified.
            _wheelController.Reinitialize();
        }

        private void StopRotateWheel(int targetSegmentId, bool isStoppedByButton) {
            _wheelController.Stop(targetSegmentId, GetTargetAngle(targetSegmentId), isStoppedByButton);
        }
        
        public void SpinWheel() {
            StartRotateWheel();
        }
        
        private float GetTargetAngle(int segmentId) {
            if (!SegmentAngle.ContainsKey(segmentId)) {
                // An id missing from SegmentAngle throws AnalyticException before the controller
                // is asked to stop.
                throw new AnalyticException($"Undefined segment {segmentId}" + "on wheel");
            }

            return SegmentAngle[segmentId];
        }
        
        private int GetTargetId(float angle) {
            // The winning segment is the one whose angle gives the smallest NormalizeAngle of its
            // difference from the given angle.
            return SegmentAngle.MinBy(s => WheelController.NormalizeAngle(s.Value - angle)).Key;
        }
    }
}
