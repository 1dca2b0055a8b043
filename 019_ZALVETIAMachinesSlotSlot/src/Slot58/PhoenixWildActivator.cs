/*
 * Plays wild animations through the advanced wild activator. On the first, non-cycle animation it
 * hides the stopped reel entity at that position and puts a substitute entity there. The cycle
 * animation adds nothing beyond the base behaviour.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Graphics;
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot54;
using ZALVETIA.Machines.Slot;
using Evtero.Fsm;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero.Actions;
using Evtero.Events;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot58
{	
	public class PhoenixWildActivator : AdvancedWildActivator
	{
		public PhoenixWildActivator(GameComponent[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
			: base(wilds, nameConvention, wildIndexes)
		{
		}

		public PhoenixWildActivator(GameComponent[][] wilds, Vector2D symbolSize, GameComponent animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention)
			: base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
		{
		}
		
		private void SetVisible(int reelIndex, int iconPosition, bool visible)
		{
			// The position may hold no stopped entity, and then nothing is hidden.
			var entity = Engine.GetStopedEntity(reelIndex, iconPosition);
			if (entity != null)
			{
				Engine.SetVisible(entity, visible);
			}
		}

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // Only the first animation hides and swaps the entity. Starting the cycle animation at
            // the same spot leaves it as it is.
            if (animationNum != CycleAnimation)
            {
                SetVisible(reelNum, iconPosition, false);
                this.Engine.SubstituteEntity(reelNum, iconPosition, iconIndex, 1701, true);
            }
        }
	}
}
