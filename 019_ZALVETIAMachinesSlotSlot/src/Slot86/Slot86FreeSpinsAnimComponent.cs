/*
 * Plays the Slot86 free-spins animation each time a ShowRunningElephants event arrives. The
 * component listens on the event aggregator between Load and Unload. Each event creates a new
 * SlotFeatureHolder at the icon renderer's position, starts it with "show" and tracks it in a
 * list. OnAnimDone then removes, unsubscribes and disposes the finished holder.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
	class Slot86FreeSpinsAnimComponent : FeatureAnimComponent, IListener<Slot86Events.ShowRunningElephants> {

		private readonly List<SlotFeatureHolder> _holders = new List<SlotFeatureHolder>();

		public override void Load(SlotCommon.LoadContext context) {
			base.Load(context);
			this.MachineEnvironment.EventAggregator.AddListener(this);
		}

		public override void Unload(LoadContext context) {
			base.Unload(context);
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		public void Handle(Slot86Events.ShowRunningElephants message) {

			// Each event overwrites _featureHolder, so several holders may run at once; the list
			// keeps the older ones reachable for cleanup.
			_featureHolder = new SlotFeatureHolder("freeSpinsAnim/freeSpinsAnim.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
			_holders.Add(_featureHolder);
			_featureHolder.OnAnimDone += OnAnimDone;
			_featureHolder.Start(_iconRendererObject.GetTransformModel().Position, "show");
		}

		/// <summary>
		/// Unsubscribes before disposing so the finished holder cannot call back here, and clears
		/// the field when it still points at that holder.
		/// </summary>
		protected override void OnAnimDone(Evtero.Components.GameComponent holder) {
			var done = _holders.Find(h => h.Holder == holder);
			if (done != null) {
				_holders.Remove(done);
				done.OnAnimDone -= OnAnimDone;
				done.Dispose();
				if (_featureHolder == done) {
					_featureHolder = null;
				}
			}
		}
	}
}
