/*
 * Gives the re-spins mode access to its own reel engines and view reels within a multi-engine
 * slot. Both come from the engine indexes that the switcher config assigns to ReSpinsSlotMode. The
 * engine list is built on first use and cached by Lazy. The view reels are rebuilt from the
 * current spin response each time they are read.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins
{
	internal class Slot317ReSpinsEngineProvider
	{
		public int ReSpinsSlotMode { get; }
		private readonly ISlotSwitcherEngineConfig _switcherConfig;
		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IMultiEngineReelMapping _reelMapping;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly Lazy<IList<IReelEngine>> _reelEngines;

		/// <summary>
		/// Built once on first read; later config changes are not reflected.
		/// </summary>
		public IList<IReelEngine> ReelEngines => _reelEngines.Value;

		/// <summary>
		/// Reads _responseProvider.Current, so a response must already be available; each access
		/// rebuilds new lists.
		/// </summary>
		public List<List<List<int>>> ViewReels => GetViewReels();

		public Slot317ReSpinsEngineProvider(
			int reSpinsSlotMode,
			ISlotSwitcherEngineConfig switcherConfig,
			IMultiReelEngine multiReelEngine,
			IMultiEngineReelMapping reelMapping,
			IResponseProvider<SpinResponse> responseProvider)
		{
			ReSpinsSlotMode = reSpinsSlotMode;
			_switcherConfig = switcherConfig;
			_multiReelEngine = multiReelEngine;
			_reelMapping = reelMapping;
			_responseProvider = responseProvider;
			_reelEngines = new Lazy<IList<IReelEngine>>(GetReelEngines);
		}

		private IList<IReelEngine> GetReelEngines()
		{
			var engines = _multiReelEngine.ReelEngines
				.GetItemsByIndex(_switcherConfig.GetModeEngineIndexes(ReSpinsSlotMode))
				.Cast<IReelEngine>()
				.ToList();

			return engines;
		}

		private List<List<List<int>>> GetViewReels()
		{
			var modeEngineIndexes = _switcherConfig.GetModeEngineIndexes(ReSpinsSlotMode);
			// One entry per mode engine, in config index order; for indexes [1, 3], element 0
			// holds engine 1's reels.
			var viewReels = modeEngineIndexes
				.Select(x => ExtractViewReelsForEngine(_responseProvider.Current, x))
				.ToList();

			return viewReels;
		}

		private List<List<int>> ExtractViewReelsForEngine(SpinResponse response, int engineIndex)
		{
			// The mapping for that engine cuts its part out of the full view reel grid in the
			// response.
			return _reelMapping.ReelMappings[engineIndex].ExtractSubViewReels(response.ViewReels);
		}
	}
}
