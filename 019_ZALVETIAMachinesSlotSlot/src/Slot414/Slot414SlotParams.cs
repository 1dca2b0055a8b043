/*
 * Describes the reel layout of a multi-engine slot to its base class. It registers a full-grid
 * engine for the base game, a second full-grid engine for free spins, and one single-cell engine
 * for each re-spin and extended re-spin position listed in the config. Each group of engines is
 * switched on by a named response condition taken from the condition provider. DefineMapReels and
 * DefineSlotParams yield the same engine count, because the height sums in DefineSlotParams equal
 * the loop counts in DefineMapReels.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using Slots.Common.PrefabSets;
using Slots.Common.Resource;
using Slot379MultiLineProvider = ZALVETIA.Machines.Slot.Slot.Slot379.Slot379MultiLineProvider;

namespace ZALVETIA.Machines.Slot.Slot.Slot414
{
	public class Slot414SlotParams : MultiEngineSlotParams
	{
		private readonly Slot414MainConfig _config;
		private readonly Slot367IconsConfig _iconsConfig;
		private readonly IConditionProvider _conditionProvider;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		
		/// <summary>
		/// Visible grid size comes from config, with the reel count as width and the line count as
		/// height, so 5 reels by 5 lines gives a 5x5 Size.
		/// </summary>
		protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);
		
		public Slot414SlotParams(
			Slot414MainConfig config,
			IConditionProvider conditionProvider,
			IResponseProvider<SpinResponse> responseProvider) :
			base(-1, -1)
		{
			_config = config;
			_conditionProvider = conditionProvider;
			_responseProvider = responseProvider;
			_iconsConfig = _config.Icons;
			
			UseGlobalProviderFactory = true;
			FooterType = FooterType.T7;
			ReelCount = _config.ParamsConfig.ReelCount;
			LineCount = _config.ParamsConfig.LineCount;

			// Only the first configured free-spins icon counts as scatter and only the first wild
			// icon as wild; both lists need at least one entry or indexing throws.
			ScatterIcons = new List<IconDescr>
			{
				new IconDescr(_config.Icons.FreeSpinsIcons[0], 1)
			};

			WildIcons = new List<IconDescr>
			{
				new IconDescr(_config.Icons.WildIcons[0], 1)
			};

			// The prefab set repository is picked by WD.ECoreType, and exactly two core types are
			// registered here.
			GlobalProviderFactoryTemplate = new SlotGlobalProviderFactoryTemplate
			{
				PrefabSetRepository = new SwitchResolveRepository<IPrefabSetRepository, WD.ECoreType>(
					new Dictionary<WD.ECoreType, IPrefabSetRepository>
					{
						{ WD.ECoreType.WMS_ES_M2, new Slot379SetRepository() },
						{ WD.ECoreType.WMS_NW_M2, new NetworkPrefabSetRepository() }
					})
			};
		}

		public override IResourceNameConvention CreateResourceConvention()
		{
			return new MultiEngineResourceNameConvention();
		}

		protected override MultiLineProvider CreateMultiLineProvider()
		{
			return new Slot379MultiLineProvider(Params);
		}

		protected override void DefineMapReels()
		{
			// All four condition names must be known to the condition provider; each becomes an
			// activity detector that decides when its group of engines is active.
			var isBaseGame = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsBaseGameMode");
			var isFreespins = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
			var isRegularReSpins = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsRegularReSpinsMode");
			var isExtendedReSpins = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsExtendedReSpinsMode");
			
			var baseGameEngineDetector = new ActivityConditionEngineAdapter(isBaseGame);
			var freespinEngineDetector = new ActivityConditionEngineAdapter(isFreespins);
			var reSpinEngineDetector = new ActivityConditionEngineAdapter(isRegularReSpins);
			var extendedSpinEngineDetector = new ActivityConditionEngineAdapter(isExtendedReSpins);
			
			// Engine 0 covers the whole visible grid in the base game, and engine 1 covers the
			// same grid in free spins.
			ReelMappings.Add(
				new MultiEngineReelMapping(new Rectangle(ViewReelsSize), 
					ViewReelsSize, 
					WinLinesMapping.Wrong, 
					baseGameEngineDetector
				)
			);
			
			ReelMappings.Add(
				new MultiEngineReelMapping( 
					new Rectangle(ViewReelsSize), 
					ViewReelsSize,
					WinLinesMapping.Wrong, 
					freespinEngineDetector
				)
			);

			// Adds one single-cell engine per row of each re-spin column, and column i of the
			// height list maps to reel i + 1, so reel 0 never gets a re-spin cell. For example,
			// heights [3, 4] add reel 1 rows 0 to 2 and reel 2 rows 0 to 3, which is seven
			// engines.
			for (int i = 0; i < _config.ExtendedConfig.ReSpinReelsHeight.Count; i++)
			{
				for (int j = 0; j < _config.ExtendedConfig.ReSpinReelsHeight[i]; j++)
				{
					ReelMappings.Add(CreateMapping(i + 1, j, reSpinEngineDetector));
				}
			}
			
			// Extended re-spin cells use the same column mapping with their own heights and
			// detector, and they are appended after all regular re-spin cells.
			for (int i = 0; i < _config.ExtendedConfig.ExtendedReSpinReelsHeight.Count; i++)
			{
				for (int j = 0; j < _config.ExtendedConfig.ExtendedReSpinReelsHeight[i]; j++)
				{
					ReelMappings.Add(CreateMapping(i + 1, j, extendedSpinEngineDetector));
				}
			}
		}

		protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
		{
			return new Slot414IconEnumerator(_config, _iconsConfig, slotColumns, slotRows, _conditionProvider, _responseProvider);
		}
		
		protected override void DefineSlotParams()
		{
			// The base-game and free-spins engines get a fixed 5x5 graphics size rather than the
			// configured counts.
			Params.Add(GetSymbolGraphicsSlotParams(5, 5));
			Params.Add(GetSymbolGraphicsSlotParams(5, 5));
			
			// Adds one 1x1 entry per single-cell engine; for example, heights [3,3,3] and [4,4,4]
			// give 9 + 12 = 21 entries after the two grid entries, 23 in total.
			int engines = _config.ExtendedConfig.ReSpinReelsHeight.Sum() + _config.ExtendedConfig.ExtendedReSpinReelsHeight.Sum();
			for (int i = 0; i < engines; i++)
			{
				Params.Add(GetSymbolGraphicsSlotParams(1, 1));
			}
		}

		private MultiEngineReelMapping CreateMapping(int reel, int line, ActivityConditionEngineAdapter detector)
		{
			return new MultiEngineReelMapping(
				new Rectangle(reel, line, 1, 1),
				new Size(1,1),
				WinLinesMapping.Wrong,
				detector
			);
		}

		private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
		{
			return new SymbolIconsSlotParams
			{
				ResourceConvention = new MultiEngineResourceNameConvention(),
				UseGlobalProviderFactory = true,
				FooterType = FooterType.T7,
				ReelCount = reelCount,
				LineCount = lineCount
			};
		}
	}
}
