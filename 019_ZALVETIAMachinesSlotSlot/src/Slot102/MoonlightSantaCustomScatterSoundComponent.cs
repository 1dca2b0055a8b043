/*
 * Plays a scatter sound when the scatter state is entered for a response that begins free spins.
 * It stops the sound when the next request state is entered. Initialize looks up the player and
 * registers it for ticking, and it needs the context stored by Load.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class MoonlightSantaCustomScatterSoundComponent : SlotComponent
	{
		private LoadContext _loadContext;
		private Evtero.Scene.V2.SoundPlayerSceneObject _scatterSound;

		public override void Load(LoadContext context)
		{
			_loadContext = context;
		}

		public override void Initialize()
		{
			// The player is the first child of "scatter_sound". The as cast gives null if that
			// child is not a sound player.
			_scatterSound = _loadContext.SoundsScene.FindById<Evtero.Scene.V2.SceneObject>("scatter_sound").Children[0] as Evtero.Scene.V2.SoundPlayerSceneObject;
			// Adding the player to the tickable lets it receive updates while it plays.
			_loadContext.Tickable.AddChild(_scatterSound);
		}

		public override void Subscribe()
		{
			GameStateMachine.Scatter.ParamedEntering += ScatterOnParamedEntered;
			GameStateMachine.MakeRequest.Entered += MakeRequestOnEntered;
		}

		public override void Unsubscribe()
		{
			// Unsubscribe can run when no state machine is set, so the handlers are removed only
			// if one exists.
			if (GameStateMachine != null)
			{
				GameStateMachine.Scatter.ParamedEntering -= ScatterOnParamedEntered;
				GameStateMachine.MakeRequest.Entered -= MakeRequestOnEntered;
			}
		}

		private void ScatterOnParamedEntered(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current,
						 ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
		{
			// Scatter entries that do not begin free spins leave the sound silent.
			if (current.FreeSpins.IsBegin)
			{
				_scatterSound.Play();
			}
		}

		private void MakeRequestOnEntered()
		{
			_scatterSound.Stop();
		}
	}
}
