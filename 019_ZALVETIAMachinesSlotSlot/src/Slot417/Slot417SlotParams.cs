/*
 * Builds the engine layout for a grid in which every cell is its own one-reel, one-row engine,
 * plus one extra engine covering the whole grid. The constructor copies the grid size and the
 * scatter, coin and wild icon lists from the config. DefineSlotParams then adds one engine per
 * cell followed by the full-grid engine, and DefineMapReels adds mappings in that same order:
 * cells first in row-major order, the full-grid mapping last. Line models come from the Slot355
 * multiline provider built over those engine params.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Factory;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot417.Workers;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using Slots.Common.Machines;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils;
using IResourceNameConvention = ZALVETIA.Machines.Slot.IResourceNameConvention;
using Size = Evtero.Size;
using Rectangle = Evtero.Rectangle;
using ILineModel = ReelsEngine.Lines.ILineModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot417
{
  internal class Slot417SlotParams : MultiEngineSlotParams
  {
    /// <summary>
    /// Width is the reel count and height the line count; every mapping below uses this as its view
    /// size.
    /// </summary>
    protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount,
                                                      _config.ParamsConfig.LineCount);

    protected const float DistanceBetweenIcons = 0.25f;

    private readonly Slot417MainConfig _config;
    /// <summary>
    /// The base receives -1 for both counts; the real ReelCount and LineCount are set from the
    /// config in the body.
    /// </summary>
    public Slot417SlotParams(Slot417MainConfig config) : base(-1, -1)
    {
      _config = config;
      UseGlobalProviderFactory = true;
      FooterType = FooterType.Grid;
      ReelCount = _config.ParamsConfig.ReelCount;
      LineCount = _config.ParamsConfig.LineCount;
      // These are the lists that CreateSingleEngine hands to every single-cell engine.
      ScatterIcons = _config.Icons.ScatIcons.ConvertAll(x => new IconDescr(x, 1));
      BonusIcons = _config.Icons.CoinIcons.ConvertAll(x => new IconDescr(x, 1));
      WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x, 1));
    }
    protected override void DefineSlotParams()
    {
      // One engine per cell: with 5 reels and 3 lines this adds 15 cell engines, and the full-grid
      // engine follows as the 16th entry.
      var totalReels = _config.ParamsConfig.ReelCount * _config.ParamsConfig.LineCount;
      Enumerable.Range(0, totalReels).ForEach(i =>
      {
        Params.Add(CreateSingleEngine());
      });
      
      Params.Add(CreateAnimationEngine());
    }

    /// <summary>
    /// Unlike the cell engines, this one takes the full grid size and builds its icon lists from
    /// the config again instead of using the ones set in the constructor.
    /// </summary>
    private IGraphicsSlotParams CreateAnimationEngine()
    {
      return new DefaultGraphicsSlotParams
      {
        ReelCount = _config.ParamsConfig.ReelCount,
        LineCount = _config.ParamsConfig.LineCount,
        BonusIcons = _config.Icons.CoinIcons.ConvertAll(x => new IconDescr(x, 1)),
        ScatterIcons = _config.Icons.ScatIcons.ConvertAll(x => new IconDescr(x, 1)),
        WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x, 1)),
        ResourceConvention = new MultiEngineResourceNameConvention()
      };
    }
    
    /// <summary>
    /// Each cell engine is one reel by one line.
    /// </summary>
    protected DefaultGraphicsSlotParams CreateSingleEngine()
    {
      return new DefaultGraphicsSlotParams
      {
        ReelCount = 1,
        LineCount = 1,
        BonusIcons = BonusIcons,
        ScatterIcons = ScatterIcons,
        WildIcons = WildIcons,
        ResourceConvention = new MultiEngineResourceNameConvention()
      };
    }
   

    public override IResourceNameConvention CreateResourceConvention()
    {
      return new MultiEngineResourceNameConvention();
    }

    protected override void DefineMapReels()
    {
      // One detector instance is shared by every mapping added below.
      var detector = new AlwaysActiveEngineDetector();
      var singleEngines = _config.ParamsConfig.ReelCount * _config.ParamsConfig.LineCount;
      var linesCount = Utils.Pow(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);
      Enumerable.Range(0, singleEngines).ForEach(index =>
      {
        ReelMappings.Add(CreateSingleEngineMapping(index, linesCount, detector));
      });
      
      ReelMappings.Add(CreateAnimEngine(detector));
    }

    private MultiEngineReelMapping CreateAnimEngine(IActivityEngineDetector detector)
    {
      // The rectangle starts at the origin and spans the whole grid, pairing with the engine added
      // last in DefineSlotParams.
      return new MultiEngineReelMapping(new Rectangle(0, 0, _config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount), ViewReelsSize, WinLinesMapping.Wrong, detector);
    }

    private MultiEngineReelMapping CreateSingleEngineMapping(int index, int linesCount, IActivityEngineDetector detector)
    {
      // The index maps row-major: with 5 reels, index 7 gives x = 2, y = 1, a 1 by 1 rectangle on
      // the third reel of the second row.
      var x = index % _config.ParamsConfig.ReelCount;
      var y = index / _config.ParamsConfig.ReelCount;
      
      return new MultiEngineReelMapping(new Rectangle(x, y, 1, 1), ViewReelsSize, WinLinesMapping.Wrong, detector);
    }
    /// <summary>
    /// Both the provider and the full list of multiline models are kept on the instance; only the
    /// first model is returned.
    /// </summary>
    public override ILineModel CreateLineModel(ContainerNode scene, IResourceFactory resourceFactory)
    {      
      var lineModelProvider = CreateMultiLineProvider();
      _lineModelProvider = lineModelProvider;
      MultiLineModels = lineModelProvider.CreateMultiline(scene, resourceFactory, ResourceConvention);

      return MultiLineModels[0];
    }

    /// <summary>
    /// The provider is given the Params list that DefineSlotParams fills with the cell engines and
    /// then the full-grid engine.
    /// </summary>
    protected override MultiLineProvider CreateMultiLineProvider()
    {
      return new Slot355MultiLineProvider(Params);
    }
    /// <summary>
    /// Every engine gets a Slot355 enumerator sized by the columns and rows passed in.
    /// </summary>
    protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
    {
      return new Slot355IconEnumerator(slotColumns, slotRows);
    }
  }
}
