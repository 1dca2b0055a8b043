/*
 * Puts regular icons back on the base-game reels when free spins end. SetBaseGameIcons takes the
 * first engine of the regular mode. After a response that had respins, it hands a random grid from
 * GetRandomIcons to the icons switcher. Otherwise it writes icons straight into that engine's
 * force-stopped entities through the drawable component.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot273.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using Evtero.Ext.Utils;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
	public class Slot414IconsReplacer : ISlot414IconsReplacer
	{
		private readonly IMultiReelEngine _multiReelEngine;

		private readonly IResponseProvider<SpinResponse> _responseProvider;

		private readonly Slot367IconsConfig _iconsConfig;

		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly Slot273IconsSwitcher _iconsSwitcher;

		private readonly Slot367ParamsConfig _paramsConfig;

		public Slot414IconsReplacer(
			IMultiReelEngine multiReelEngine,
			IResponseProvider<SpinResponse> responseProvider,
			Slot367IconsConfig iconsConfig,
			Slot414SwitcherConfig switcherConfig,
			Slot273IconsSwitcher iconsSwitcher,
			Slot367ParamsConfig paramsConfig)
		{
			_multiReelEngine = multiReelEngine;
			_responseProvider = responseProvider;
			_iconsConfig = iconsConfig;
			_switcherConfig = switcherConfig;
			_iconsSwitcher = iconsSwitcher;
			_paramsConfig = paramsConfig;
		}

		public void SetBaseGameIcons()
		{
			List<int> indexes = _switcherConfig.GetModeEngineIndexes(_switcherConfig.RegularEngineIndex);
			ReelEngine engine = _multiReelEngine.ReelEngines[indexes.First()];

			// A null Previous makes this comparison false, so the direct-write branch is used.
			if (_responseProvider.Previous?.ReSpinCount > 0)
			{
				_iconsSwitcher.SetCurrentIconsForEngine(_switcherConfig.RegularEngineIndex, GetRandomIcons());
			}
			else
			{
				SetBaseGameIconsForEngine(engine);
			}
		}

		public List<List<int>> GetRandomIcons()
		{
			List<List<int>> randomIcons = new List<List<int>>();
			// The grid is built reel by reel from the params config. For example, ReelCount 5 and
			// LineCount 3 give five lists of three random regular icons.
			for (int reel = 0; reel < _paramsConfig.ReelCount; reel++)
			{
				List<int> reelIcons = new List<int>();
				for (int line = 0; line < _paramsConfig.LineCount; line++)
				{
					reelIcons.Add(_iconsConfig.RegularIcons.RandomElement());
				}
				randomIcons.Add(reelIcons);
			}

			return randomIcons;
		}

		private void SetBaseGameIconsForEngine(IReelEngine engine)
		{
			int reelCount = engine.ReelConfig.ReelCount;
			int lineCount = engine.ReelConfig.LineCount;
			var index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

			for (int reel = 0; reel < reelCount; reel++)
			{
				for (int line = 0; line < lineCount; line++)
				{
					int shift = IsFirstLineShifted(engine) ? 1 : 0;
					Evtero.Entities.Entity entity = engine.GetForceStopedEntity(reel, line + shift);
					entity?.Set(index, GetReplacedIcon(reel, line));
				}
			}
		}

		private int GetReplacedIcon(int reel, int line)
		{
			int icon = _responseProvider.Current.ViewReels[reel][line];
			int defaultIcon = _iconsConfig.RegularIcons.RandomElement();

			// A random regular icon is used unless it is 0, in which case the current response's
			// ViewReels cell is used. For example, random 7 gives 7, and random 0 gives
			// ViewReels[reel][line].
			return defaultIcon == 0 ? icon : defaultIcon;
		}

		private bool IsFirstLineShifted(IReelEngine engine)
		{
			return !engine.EntityCache.TryGet(0, -1, out Evtero.Entities.Entity _);
		}
	}
}
