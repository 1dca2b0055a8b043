/*
 * Exposes the list of coloring lines a reels object draws.
 */
using System.Collections.Generic;
using ReelsEngine.Lines;

namespace ReelsEngine.ReelsSceneObjects
{
    public interface IReelsLinesObject
    {
        List<ColoringLine> DrawableLines { get; }
    }
}
