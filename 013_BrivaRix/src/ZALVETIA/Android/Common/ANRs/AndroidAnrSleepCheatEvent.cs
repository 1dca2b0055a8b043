namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// Asks the ANR handler to hold the main thread (a developer's way to try the monitoring).
    /// </summary>
    public class AndroidAnrSleepCheatEvent
    {
    }
}
