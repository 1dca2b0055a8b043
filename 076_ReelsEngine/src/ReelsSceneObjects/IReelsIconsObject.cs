/*
 * Holds the icons a reels object draws, each with position and Id, plus a replaceable comparer
 * that sets their draw order.
 */
using System.Collections.Generic;
using Evtero.Components;
using Evtero;

namespace ReelsEngine.ReelsSceneObjects
{
    public struct IconsInfo {
        public GameComponent Icon;
        public Vector2D Position;

        public int Id;
    }

    public interface IReelsIconsObject
    {
        List<IconsInfo> DrawableIcons { get; set; }
        IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
        GameComponent GameComponent { get; }
    }
}
