namespace ZALVETIA.Common.Analytics.Log
{
    /// <summary>
    /// Writes to the device's own console under a tag, past the program's log targets.
    /// </summary>
    public interface IDeviceConsoleLogger
    {
        void Info(string tag, string message);

        void Error(string tag, string message);
    }
}
