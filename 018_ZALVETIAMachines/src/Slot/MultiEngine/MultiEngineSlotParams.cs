using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The parameters of a slot that plays several reel engines over one view: each engine's own parameters
    /// (<see cref="Params"/>) and where it lies on the view (<see cref="ReelMappings"/>), both in the engines' order,
    /// defined by the machine once it is made (its post construction); each engine's reels config, icon enumerator
    /// and line model. The slot's own reel and line counts are the view's where the machine gives none (-1).
    /// </summary>
    public abstract class MultiEngineSlotParams : DefaultGraphicsSlotParams, IMultiEngineSlotParams, IMultiEngineReelMapping, IMultiReelsConfigs, IPostConstructable
    {
        protected MultiEngineSlotParams(int reelCount, int lineCount)
        {
            ReelCount = reelCount;
            LineCount = lineCount;
        }

        public List<IGraphicsSlotParams> Params { get; } = new List<IGraphicsSlotParams>();

        public List<MultiEngineReelMapping> ReelMappings { get; } = new List<MultiEngineReelMapping>();

        /// <summary>Each engine's reels config, made with the slot's reels config.</summary>
        public List<IReelsConfig> MultiReelConfigs { get; } = new List<IReelsConfig>();

        public IReadOnlyList<IReelsConfig> ReelsConfigs => MultiReelConfigs;

        /// <summary>Each engine's line model, made with the slot's line model.</summary>
        public List<ILineModel> MultiLineModels { get; protected set; } = new List<ILineModel>();

        /// <summary>The view the engines share: reels by rows.</summary>
        protected abstract Size ViewReelsSize { get; }

        /// <summary>The gap between two neighbouring icons of an engine, in the scene's units.</summary>
        protected virtual float DistanceBeetweenIcons => 0f;

        public virtual void PostConstruction()
        {
            DefineSlotParams();
            DefineMapReels();
            if (ReelCount < 0)
                ReelCount = ViewReelsSize.Width;
            if (LineCount < 0)
                LineCount = ViewReelsSize.Height;
        }

        /// <summary>Adds each engine's parameters to <see cref="Params"/>.</summary>
        protected abstract void DefineSlotParams();

        /// <summary>Adds each engine's place on the view to <see cref="ReelMappings"/>, in the order of <see cref="Params"/>.</summary>
        protected abstract void DefineMapReels();

        /// <summary>The start's reels are the view the engines share: a row holds the view's reels.</summary>
        public override void ValidateStartGameResponse(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse response, ReelsEngine.BaseGame.Config.IGameConfig gameConfig)
        {
            var rows = response?.InitialReels;
            if (rows != null && rows.Any(row => row.Count != ViewReelsSize.Width))
            {
                throw new System.InvalidOperationException(
                    $"The start game response holds rows of {rows.First(row => row.Count != ViewReelsSize.Width).Count} reels, the view {ViewReelsSize.Width}");
            }
        }

        /// <summary>
        /// Each engine's reels fill its icons holder (the engine's convention's holder name with its index); the
        /// slot's reels config is the first engine's.
        /// </summary>
        public override IReelsConfig CreateReelConfig(GameComponent slotScene)
        {
            MultiReelConfigs.Clear();
            for (var i = 0; i < Params.Count; i++)
            {
                var currentParams = Params[i];
                var holder = slotScene.BfSearch<GameComponent>(string.Format(currentParams.ResourceConvention.IconsHolderName, i)) ?? slotScene;
                var size = holder.GetSize();
                var symbolSize = new Vector2D(
                    (size.Width - DistanceBeetweenIcons * (currentParams.SlotColumns - 1)) / currentParams.SlotColumns,
                    (size.Height - DistanceBeetweenIcons * (currentParams.SlotRows - 1)) / currentParams.SlotRows);
                MultiReelConfigs.Add(CreateReelsConfig(i, holder, symbolSize, currentParams));
            }

            return MultiReelConfigs.Count > 0 ? MultiReelConfigs[0] : base.CreateReelConfig(slotScene);
        }

        protected virtual DefaultReelsConfig CreateReelsConfig(int engineIndex, GameComponent iconHolder, Vector2D symbolSize, IGraphicsSlotParams currentParams)
        {
            var size = iconHolder.GetSize();
            var start = iconHolder.BfSearch<GameComponent>(SlotStartName);
            return new DefaultReelsConfig
            {
                SlotPosition = start != null ? PositionOf(start) : Vector2D.Zero,
                SlotSize = new Vector2D(size.Width, size.Height),
                SymbolSize = symbolSize,
                ReelCount = currentParams.ReelCount,
                LineCount = currentParams.LineCount
            };
        }

        /// <summary>Each engine's icon enumerator, in the engines' order.</summary>
        public List<IIconEnumerator> CreateIconEnumerators()
        {
            var enumerators = new List<IIconEnumerator>(Params.Count);
            for (var i = 0; i < Params.Count; i++)
            {
                enumerators.Add(CreateIconEnumerator(i, Params[i].SlotColumns, Params[i].SlotRows));
            }

            return enumerators;
        }

        /// <summary>The icon an engine's plain enumerator fills a cell of a reel with (the reel's index where none is given; the icon
        /// enumerator component gives its engines' random functions).</summary>
        public System.Func<int, System.Func<int, int>> IconsRandomFunc { get; set; }

        protected virtual IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            return new SymbolEnumerator(slotColumns, slotRows, Params[engineIndex].SuperSymbols, IconsRandomFunc?.Invoke(engineIndex) ?? (reel => reel));
        }

        public override ILineModel CreateLineModel(GameComponent slotScene, IResourceFactory resourceFactory)
        {
            return slotScene is ContainerNode node ? CreateLineModel(node, resourceFactory) : CreateMultiLineModels(slotScene, resourceFactory);
        }

        /// <summary>Each engine's line model; the slot's is the first engine's.</summary>
        public virtual ILineModel CreateLineModel(ContainerNode scene, IResourceFactory resourceFactory)
        {
            return CreateMultiLineModels(scene, resourceFactory);
        }

        protected virtual MultiLineProvider CreateMultiLineProvider()
        {
            return new MultiLineProvider(Params.Count);
        }

        private ILineModel CreateMultiLineModels(GameComponent scene, IResourceFactory resourceFactory)
        {
            var lineModelProvider = CreateMultiLineProvider();
            _lineModelProvider = lineModelProvider;
            MultiLineModels = lineModelProvider.CreateMultiline(scene, resourceFactory, ResourceConvention);
            return MultiLineModels[0];
        }
    }
}
