/*
 * Places movable icons in the reels area using the re-spin reel config chosen by `RespinConfigId`,
 * with an extra vertical gap added per row.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons
{
    using System;
    using ZALVETIA.Machines.Core;
    using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
    using ZALVETIA.Machines.Slot.Scene;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using Evtero;

    public class Slot455ReelsAreaIconMovementController : ReelsAreaIconMovementController
    {
        private readonly IMultiReelsConfigs _reelsConfigs;
        private readonly Slot455ReelsAreaIconMovementConfig _areaIconMovementConfig;

        public Slot455ReelsAreaIconMovementController(
            IFramePulse framePulse,
            IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider,
            string containerName,
            int emptyIconId,
            IMultiReelsConfigs reelsConfigs,
            Slot455ReelsAreaIconMovementConfig areaIconMovementConfig)
            : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            _reelsConfigs = reelsConfigs;
            _areaIconMovementConfig = areaIconMovementConfig;
        }

        /// <summary>
        /// The formula is x = ceil(X·SymbolSize.X + Offset.X) and y = Y·SymbolSize.Y + Y·OffsetY.
        /// Only x is rounded, and no config offset is added to y. For example, SymbolSize (100,
        /// 80), Offset.X 10.5, OffsetY 4 and index (2, 1) give x = ceil(210.5) = 211 and y = 80 + 4
        /// = 84.
        /// </summary>
        protected override Vector2D GetIconPosition(Point iconIndex)
        {
            var respinConfigId = _areaIconMovementConfig.RespinConfigId;
            var config = _reelsConfigs.ReelsConfigs[respinConfigId];
            var x = (float)Math.Ceiling(iconIndex.X * config.SymbolSize.X + config.Offset.X);
            var y = iconIndex.Y * config.SymbolSize.Y;

            return new Vector2D(x, y + (iconIndex.Y * _areaIconMovementConfig.OffsetY));
        }
    }
}
