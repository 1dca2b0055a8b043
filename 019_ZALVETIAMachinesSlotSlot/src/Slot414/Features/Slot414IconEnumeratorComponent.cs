/*
 * Supplies each reel engine with the function that picks its random icons: the regular engine
 * draws from the regular icon set, the free-spins engine draws from the high icon set, and any
 * other engine gets the empty icon id.
 */
using System;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features
{
	public class Slot414IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
	{
		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly Slot367IconsConfig _iconsConfig;

		public Slot414IconEnumeratorComponent(Slot414SwitcherConfig switcherConfig, Slot367IconsConfig iconsConfig)
		{
			_switcherConfig = switcherConfig;
			_iconsConfig = iconsConfig;
		}

		protected override Func<int, int> GetIconsRandomFunc(int index)
		{
			// The returned functions ignore their int argument. If both configured indexes are
			// equal, the regular branch wins.
			if (index == _switcherConfig.RegularEngineIndex)
			{
				return x => _iconsConfig.RegularIcons.RandomElement();
			}

			if (index == _switcherConfig.FreeSpinsEngineIndex)
			{
				return x => _iconsConfig.HighIcons.RandomElement();
			}

			return x => _iconsConfig.EmptyIconId;
		}
	}
}
