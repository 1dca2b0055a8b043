using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.ReelEngine
{
    /// <summary>
    /// Machine 355's reel engine, which 424's multi-engine component makes for each of its engines: the machines' core
    /// engine from its parts (no file of 355 gives it more).
    /// </summary>
    public class Slot355ReelEngine : ZALVETIA.Machines.Core.ReelEngine
    {
        public Slot355ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }
    }
}
