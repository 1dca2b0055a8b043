/*
 * Plays per-reel dance animations on dancer components registered by icon index. One dancer sound
 * starts and stops with each call even when no dancer matches the icon.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	internal class CabaretRougeWildActivator : IReelAnimationActivator
	{
		private readonly Dictionary<int, GameComponent> _dancers = new Dictionary<int, GameComponent>();
		private readonly ISoundPlayerWrapper _dancerSound;
		
		public ReelEngine Engine { get; set; }

		private const string ANIM_PATTERN = "dancing_reel";

		public CabaretRougeWildActivator(ReelEngine reelEngine, ISoundPlayerWrapper dancerSound)
		{
			_dancerSound = dancerSound;
			Engine = reelEngine;
		}

		public void AddDancer(int iconIndex, GameComponent dancer)
		{
			// Dictionary.Add throws if a dancer is already registered for the same icon index.
			_dancers.Add(iconIndex, dancer);
		}

		public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			_dancerSound.Play();
			if (_dancers.TryGetValue(iconIndex, out var dancer))
			{
				// Posting static first resets the dancer before the reel-specific state is posted;
				// for example, reel 3 gives "dancing_reel3".
				dancer.PostStateMachineEvent("static");
				dancer.PostStateMachineEvent(ANIM_PATTERN + reelNumber);
			}
		}

		public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{ 
			_dancerSound.Stop();
			if (_dancers.TryGetValue(iconIndex, out var dancer))
			{
				dancer.PostStateMachineEvent("static");
			}
		}
		
		public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			// The duration comes from the first registered dancer whatever the iconIndex, and is 0
			// when none are registered.
			return _dancers.Count > 0 ? _dancers.First().Value.FindStateDuration(ANIM_PATTERN + reelNumber) : 0f;
		}

		public void Deinitialize()
		{		
		}
	}
}
