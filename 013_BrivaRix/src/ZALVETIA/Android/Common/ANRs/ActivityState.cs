/*
 * Lists the lifecycle states an Android activity can be in.
 */
namespace ZALVETIA.Android.Common.ANRs
{
    internal enum ActivityState
    {
        OnCreate,
        OnStart,
        OnResume,
        OnPause,
        OnStop,
        OnDestroy
    }
}
