/*
 * Builds lightning actions on an animation object. One shows a spell child at each given position
 * together with the rocks sound. The other shows a trigger child at one position together with the
 * tornado sound. Children are found by ids built from reel and line, and missing ones are skipped.
 * A null animation object gives an empty action with no sound.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot199.Models;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders
{
	internal class Slot213TornadoActionProvider
	{
		public SoundPlayerNode TornadoLightningSound { get; set; }
		public SoundPlayerNode RocksLightningSound { get; set; }
		
		public AbstractIntervalAction GetRocksLightningAction(IList<PositionState> positionsToTransform,
			GameComponent animObject)
		{
			if (animObject is null)
			{
				return new EmptyIntervalAction();
			}
			var lightningAnimations = new List<AbstractIntervalAction>();
			foreach (var position in positionsToTransform)
			{
				var lightningObj = animObject.FindById($"red_spell_{position.Reel}_{position.Line}");
				var animation = lightningObj?.PostStateMachineEventAndWait("show");
				if (!(animation is null))
				{
					lightningAnimations.Add(animation);
				}
			}

			// Added even when no child was found, so the rocks sound plays once per call.
			// RocksLightningSound must be set before the action runs.
			lightningAnimations.Add(new FuncIntervalAction(() => { RocksLightningSound.Play(); }));
			return new ParallelInterval(lightningAnimations);
		}

		public AbstractIntervalAction GetTornadoLightningAction(GameComponent animObject, PositionState positionState)
		{
			if (animObject is null)
			{
				return new EmptyIntervalAction();
			}
			// If the trigger child is missing, an empty action takes its place, so the tornado
			// sound still plays.
			var animation = animObject.FindById($"trigger_{positionState.Reel}_{positionState.Line}")
				?.PostStateMachineEventAndWait("show");
			return new ParallelInterval(new FuncIntervalAction(() => { TornadoLightningSound.Play(); }),
				animation ?? new EmptyIntervalAction());
		}
	}
}
