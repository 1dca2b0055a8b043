/*
 * Runs the ordinary dancer for icon 12 on Evtero.Scene.V2 objects, and only when every cell of the
 * reel is that icon. Restored messages set the recovery-respin flag, which spins on slot start and
 * spins once more after being cleared when free spins end to idle. When scatter is entered, each
 * reel index kept by the reference object is reset and the list is emptied.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	[System.Obsolete("Deprecated. Need delete when 116 slot converted to v3")]
	public class OrdinaryDancersComponentV2: CabaretRougeBaseDancersComponentV2, IListener<CabaretRougeRespins.Restored>
	{
		private bool _isRecoveryRespins;

		protected override int PathIndex => 1;
		protected override int IconIndex => 12;

		protected override bool IsNeedRun(List<int> lastReel)
		{
			// Also true for an empty reel, because both counts are zero.
			return lastReel.Count(icon => icon == IconIndex) == lastReel.Count;
		}

		public override void Subscribe()
		{
			base.Subscribe();
			MachineEnvironment.EventAggregator.AddListener(this);
			GameStateMachine.Scatter.Entering += ScatterOnEntering;
			GameStateMachine.EndFreeSpinToIdle.Triggered += EndFreeSpinToIdleOnTriggered;
			GameStateMachine.IdleToMakeRequest.Triggered += ToMakeRequestOnTriggered;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (GameStateMachine != null)
			{
				GameStateMachine.EndFreeSpinToIdle.Triggered -= EndFreeSpinToIdleOnTriggered;
				GameStateMachine.Scatter.Entering -= ScatterOnEntering;
				GameStateMachine.IdleToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
			}
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		public override void Initialize()
		{	
			AddAnimation(GameStateMachine.IdleToMakeRequest);
		}
		
		private void EndFreeSpinToIdleOnTriggered(Event @event)
		{
			if (_isRecoveryRespins)
			{
				_isRecoveryRespins = false;
				GameStateMachine.DoSpin();
			}
		}

		private void ScatterOnEntering()
		{
			foreach (var idx in _referenceObject.ReelIndexes)
			{
				ClearAndApplyShift(IconIndex, idx);
			}
			// Clearing after the loop stops the handled indexes from being reused on a later spin.
			_referenceObject.ReelIndexes.Clear();
		}
		
		protected override bool IsRecoveryRespins(List<List<int>> viewReels)
		{
			_isRecoveryRespins = base.IsRecoveryRespins(viewReels);
			return _isRecoveryRespins;
		}

		public override void OnSlotStarted()
		{
			base.OnSlotStarted();
			if (_isRecoveryRespins)
			{
				GameStateMachine.DoSpin();
			}
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			base.Run(awaiter);
			// A finished respin reapplies the icon at index 0 through a virtual hook that
			// subclasses can replace.
			if (IsFinishRespin)
			{
				ApplyShiftInFinishRespin();
			}
		}

		public void Handle(CabaretRougeRespins.Restored message)
		{
			// Only stores the flag; the spin itself is started on slot start or at end of free
			// spins.
			IsRecoveryRespins(message.ViewReels);
		}
		
		protected virtual void ApplyShiftInFinishRespin()
		{
			ApplyShift(IconIndex, 0);
		}
	}
}
