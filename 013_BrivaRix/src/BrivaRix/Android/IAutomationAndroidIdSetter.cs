namespace BrivaRix.Android
{
    /// <summary>
    /// Lets automation set the Android id that the device info reports; null returns to the device's own.
    /// </summary>
    public interface IAutomationAndroidIdSetter
    {
        void SetAndroidId(string androidId);
    }
}
