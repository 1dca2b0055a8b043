using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
	class Slot86FreeSpinsAnimComponent : FeatureAnimComponent, IListener<Slot86Events.ShowRunningElephants> {

		public override void Load(SlotCommon.LoadContext context) {
			base.Load(context);
			this.MachineEnvironment.EventAggregator.AddListener(this);
		}

		public override void Unload(LoadContext context) {
			base.Unload(context);
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		public void Handle(Slot86Events.ShowRunningElephants message) {

			// Each announcement builds a new holder, and the field then points at it; a holder
			// still running from an earlier announcement keeps its own subscription.
			_featureHolder = new SlotFeatureHolder("freeSpinsAnim/freeSpinsAnim.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
			_featureHolder.OnAnimDone += OnAnimDone;
			_featureHolder.Start(_iconRendererObject.GetTransformModel().Position, "show");
		}

		/// <summary>
		/// Unsubscribes before disposing so the finished holder cannot call back here, and clears
		/// the field so a second call does nothing.
		/// </summary>
		protected override void OnAnimDone(Evtero.Components.GameComponent holder) {
			if (_featureHolder != null) {
				_featureHolder.OnAnimDone -= OnAnimDone;
				_featureHolder.Dispose();
				_featureHolder = null;
			}
		}
	}
}
