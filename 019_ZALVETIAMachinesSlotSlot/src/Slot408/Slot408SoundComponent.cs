/*
 * Makes the free-spins background sound start at most once until it is stopped. _isFsSoundEnabled
 * is set after a start and cleared after every stop. A StopFreeSpinsBackgroundSound message goes
 * through the same stop path, so the next StartFreeSpinsSound plays the sound again.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot408.Events;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot408
{
	internal class Slot408SoundComponent : AutoSpinsFreeSpinsSoundComponent, IListener<Slot408Events.StopFreeSpinsBackgroundSound>
	{
		private bool _isFsSoundEnabled;

		public Slot408SoundComponent(SlotStateListenerComponent stateListener,
			string freeSpinSoundName = "free_spins_bg", string autoSpinSoundName = "reels_spin_1", string respinSoundName = "respin_background")
			: base(stateListener, freeSpinSoundName, autoSpinSoundName, respinSoundName)
		{
		}

		public void Handle(Slot408Events.StopFreeSpinsBackgroundSound message)
		{
			StopFreeSpinsBgSound();
		}
		
		public override void StartFreeSpinsSound(int freeSpinModeId)
		{
			if (!_isFsSoundEnabled)
			{
				// Calls the parameterless base overload, so freeSpinModeId does not reach the base
				// class.
				base.StartFreeSpinsSound();
			}

			_isFsSoundEnabled = true;
		}

		protected override void StopFreeSpinsBgSound()
		{
			base.StopFreeSpinsBgSound();

			_isFsSoundEnabled = false;
		}
	}
}
