using Evtero.Graphics;

namespace Evtero.Renderers
{
    /// <summary>
    /// Both interpolators are structs, so generic calls on them can bind to the type and skip
    /// boxing.
    /// </summary>
    public class SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator> : AbstractMeshRenderer
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
    {
        public readonly SkinnedMeshInterpolator<TPosInterpolator, TUvInterpolator> SkinnedMeshInterpolator;

        public SkinnedMeshRenderer()
        {
            SkinnedMeshInterpolator = new SkinnedMeshInterpolator<TPosInterpolator, TUvInterpolator>();
        }
    }
}
