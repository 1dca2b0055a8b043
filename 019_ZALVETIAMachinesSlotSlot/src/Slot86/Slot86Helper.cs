using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot65;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// What this slot's components share: the icons' draw order on every icon layer, the cells that show a range of
    /// icon ids, and a stopped icon's animation.
    /// </summary>
    internal static class Slot86Helper
    {
        /// <summary>
        /// One draw order for the regular and the long icon layers: by height on the reels, then by the icon's own
        /// draw order.
        /// </summary>
        public static readonly IComparer<IconsInfo> IconsComparer = Comparer<IconsInfo>.Create((a, b) =>
        {
            var result = a.Position.Y.CompareTo(b.Position.Y);
            return result != 0 || a.Icon == null || b.Icon == null ? result : a.Icon.DrawOrder.CompareTo(b.Icon.DrawOrder);
        });

        /// <summary>
        /// The cells of the view (rows of reels) whose icon id is from minId to maxId, both included; null when there
        /// is none.
        /// </summary>
        public static List<IconInfo> GetWildList(List<List<int>> viewReels, int minId, int maxId)
        {
            var icons = MusketeerHelper.GetWildList(viewReels, minId, maxId);
            return icons.Count == 0 ? null : icons;
        }

        /// <summary>
        /// Plays the animation of the icon stopped on the cell, and lasts as long as it.
        /// </summary>
        public static AbstractIntervalAction GetWildIconAnim(BaseReelsGame reelsGame, IconInfo icon)
        {
            var engine = reelsGame.ReelEngine;
            var entity = engine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
            var iconIndex = engine.GetStopedIconIndex(icon.ReelIndex, icon.LineIndex);
            var duration = engine.IconModel.Icon(iconIndex, true, icon.ReelIndex).CollectParallelAction().DurationInMilliseconds;
            return new SequenceInterval(new FuncIntervalAction(() => engine.StartAnimation(entity, string.Empty)),
                new TimedIntervalAction(new EmptyIntervalAction(), duration));
        }
    }
}
