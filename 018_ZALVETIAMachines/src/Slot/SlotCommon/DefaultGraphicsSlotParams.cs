using System;
using System.Collections.Generic;
using System.Linq;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.Common.LineModel;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The parameters of a plain slot: a grid of five reels of three rows, no special icons unless a machine names
    /// them, the resources named by the default convention, a simple footer, and its reels, icon enumerator and
    /// line model made from its scene and package. Machines set or override what differs.
    /// </summary>
    public class DefaultGraphicsSlotParams : IGraphicsSlotParams
    {
        /// <summary>The node inside the icons holder where the grid's first cell starts.</summary>
        public const string SlotStartName = "slot_start";

        private IResourceNameConvention _resourceConvention;

        protected DefaultLineModelProvider _lineModelProvider;

        /// <summary>The kind of slot a machine's builder says it is.</summary>
        public SlotType SlotType { get; set; }

        /// <summary>Whether the machine's spin button is the narrow one (set by Slot54's builder; read by no file).</summary>
        public bool IsSpinButtonNarrow { get; set; }

        public int ReelCount { get; set; } = 5;

        public int LineCount { get; set; } = 3;

        /// <summary>The grid's columns: its reels.</summary>
        public int SlotColumns
        {
            get => ReelCount;
            set => ReelCount = value;
        }

        /// <summary>The grid's rows: the icons a reel shows.</summary>
        public int SlotRows
        {
            get => LineCount;
            set => LineCount = value;
        }

        public List<IconDescr> WildIcons { get; set; } = new List<IconDescr>();

        public List<IconDescr> ScatterIcons { get; set; } = new List<IconDescr>();

        public List<IconDescr> BonusIcons { get; set; } = new List<IconDescr>();

        public List<IconDescr> LongIcons { get; set; } = new List<IconDescr>();

        /// <summary>One-cell wilds unless a machine names its own (the builders that list wilds name none).</summary>
        public IWildEnumerator WildEnumerator { get; set; } = new BaseWildEnumerator(1);

        public List<Symbol> SuperSymbols { get; set; } = new List<Symbol>();

        public IResourceNameConvention ResourceConvention
        {
            get => _resourceConvention ??= CreateResourceConvention();
            set => _resourceConvention = value;
        }

        public virtual SceneVersion SceneVersion { get; set; } = SceneVersion.V3;

        public FooterType FooterType { get; set; } = FooterType.Simple;

        public virtual GameOrientation InitialSlotOrientation { get; set; } = GameOrientation.Default;

        public bool ShowFooterInMiniGame { get; set; }

        public bool UseGlobalProviderFactory { get; set; }

        /// <summary>What the slot hands the global provider factory when it uses it.</summary>
        public SlotGlobalProviderFactoryTemplate GlobalProviderFactoryTemplate { get; set; }

        /// <summary>The spins' behaviours, among those the reels engine's behaviour factory holds.</summary>
        public SlotBehaviorDescriptionProvider BehaviorDescriptionProvider { get; set; } = new SlotBehaviorDescriptionProvider
        {
            RegularSpinBehaviorDescription = SlotBehaviorDescription.RegularSpinExpandingWild,
            FreeSpinBehaviorDescription = SlotBehaviorDescription.FreeSpinExpandingWild,
            ReSpinBehaviorDescription = SlotBehaviorDescription.ReSpinNormalWild,
            AutoSpinBehaviorDescription = SlotBehaviorDescription.AutoSpinExpandingWild,
            ScatterBehaviorDescription = SlotBehaviorDescription.Scatter,
            BonusBehaviorDescription = SlotBehaviorDescription.Bonus
        };

        public virtual IResourceNameConvention CreateResourceConvention()
        {
            return new DefaultResourceNameConvention();
        }

        /// <summary>
        /// The reels fill the scene's icons holder: each symbol a column's width and a row's height of it, the grid
        /// starting at the holder's start node.
        /// </summary>
        public virtual IReelsConfig CreateReelConfig(GameComponent slotScene)
        {
            var holder = slotScene.BfSearch<GameComponent>(ResourceConvention.IconsHolderName) ?? slotScene;
            var size = holder.GetSize();
            var start = holder.BfSearch<GameComponent>(SlotStartName);
            return new DefaultReelsConfig
            {
                SlotPosition = start != null ? PositionOf(start) : Vector2D.Zero,
                SlotSize = new Vector2D(size.Width, size.Height),
                SymbolSize = new Vector2D(size.Width / (float)SlotColumns, size.Height / (float)SlotRows),
                ReelCount = ReelCount,
                LineCount = LineCount
            };
        }

        public virtual IIconEnumerator CreateIconEnumerator()
        {
            // (Where no symbol spans cells, the default enumerator, whose start's cells the enumerators that wrap it read.)
            return SuperSymbols.Count == 0 ? new DefaultIconEnumerator(SlotColumns, SlotRows) : new SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, reel => reel);
        }

        public virtual ILineModel CreateLineModel(GameComponent slotScene, IResourceFactory resourceFactory)
        {
            _lineModelProvider = new DefaultLineModelProvider();
            return _lineModelProvider.Create(slotScene, resourceFactory, ResourceConvention);
        }

        /// <summary>The reels the response restores must be the slot's reels: row by row, an icon for each of them.</summary>
        public virtual void ValidateStartGameResponse(StartGameResponse response, IGameConfig gameConfig)
        {
            var rows = response?.InitialReels;
            if (rows != null && rows.Any(row => row.Count != ReelCount))
            {
                throw new InvalidOperationException(
                    $"The start game response holds rows of {rows.First(row => row.Count != ReelCount).Count} reels, the slot {ReelCount}");
            }
        }

        protected static Vector2D PositionOf(GameComponent node)
        {
            switch (node)
            {
                case SceneObject sceneObject:
                    return sceneObject.TransformModel.Position;
                case AbstractNode abstractNode:
                    return abstractNode.TransformModel.Position;
                default:
                    return Vector2D.Zero;
            }
        }
    }
}
