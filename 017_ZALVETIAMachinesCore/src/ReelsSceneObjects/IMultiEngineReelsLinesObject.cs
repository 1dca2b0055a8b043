/*
 * Exposes the line renderers of a multi-engine reels object, each giving a list of ColoringLine to
 * draw.
 */
using System.Collections.Generic;

using ZALVETIA.Machines.Core.Lines;

namespace ZALVETIA.Machines.Core.ReelsSceneObjects
{
    public interface IMultiEngineReelsLinesObject
    {
        IReadOnlyList<IReelsLinesObject> MultiLinesRenderObjects { get; }
    }

    public interface IReelsLinesObject
    {
        List<ColoringLine> DrawableLines { get; }
    }
}
