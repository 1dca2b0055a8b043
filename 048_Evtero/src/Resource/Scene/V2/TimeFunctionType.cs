namespace Evtero.Resource.Scene.V2
{
    /// <summary>
    /// The easing of a keyframe's span; the action builder's time-function table follows this
    /// order.
    /// </summary>
    public enum TimeFunctionType
    {
        Linear,
        CubicBezier,
        QuadIn,
        QuadOut,
        ParametricQuadIn,
        ParametricQuadOut
    }
}
