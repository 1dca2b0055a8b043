using System;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using Evtero.Ext.Utils;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
	public class Slot414TopTapesReplacer : ISlot414TopTapesReplacer
	{
		private readonly IMultiReelEngine _multiReelEngines;

		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly Slot367ParamsConfig _slotParams;

		private readonly Slot367IconsConfig _iconsConfig;

		public Slot414TopTapesReplacer(
			IMultiReelEngine multiReelEngines,
			Slot414SwitcherConfig switcherConfig,
			Slot367ParamsConfig slotParams,
			Slot367IconsConfig iconsConfig)
		{
			_multiReelEngines = multiReelEngines;
			_switcherConfig = switcherConfig;
			_iconsConfig = iconsConfig;
			_slotParams = slotParams;
		}

		public void ReplaceTopTapesFreeSpins()
		{
			try
			{
				var freeSpinesEngine = _multiReelEngines.ReelEngines[_switcherConfig.FreeSpinsEngineIndex];
				var index = freeSpinesEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

				// The loop bound comes from the params config rather than from the engine's own
				// reel config.
				for (int i = 0; i < _slotParams.ReelCount; i++)
				{
					freeSpinesEngine.GetForceStopedEntity(i, 0).Set(index, _iconsConfig.HighIcons.RandomElement());
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
