/*
 * Replaces every icon on the initial reels that is not a low icon with a random low icon. Icons
 * that are already low stay where they are.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class MoonlightSantaIconEnumeratorComponent : GameConfigIconEnumeratorComponent
	{
		private readonly MoonlightSantaSlotParameters _parameters;

		public MoonlightSantaIconEnumeratorComponent(MoonlightSantaSlotParameters parameters)
			: base(null)
		{
			_parameters = parameters;
		}

		protected override List<List<int>> GetInitialReels
		{
			get
			{
				// A new Random is made on each read of the property, so each read can give a
				// different layout.
				var randMachine = new Random();
				List<List<int>> initialReels = base.GetInitialReels;
				for (int reelIdx = 0; reelIdx < initialReels.Count; reelIdx++)
				{
					for (int iconIdx = 0; iconIdx < initialReels[reelIdx].Count; iconIdx++)
					{
						// LowIcons must not be empty. The list returned by the base property is
						// changed in place and then returned.
						if (!_parameters.LowIcons.Contains(initialReels[reelIdx][iconIdx]))
							initialReels[reelIdx][iconIdx] =
								_parameters.LowIcons[randMachine.Next(_parameters.LowIcons.Count)];
					}
				}
				return initialReels;
			}
		}
	}
}
