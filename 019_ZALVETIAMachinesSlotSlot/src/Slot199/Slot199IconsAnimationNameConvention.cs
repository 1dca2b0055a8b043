namespace ZALVETIA.Machines.Slot.Slot.Slot199
{
    /// <summary>
    /// The states an overlay icon's scene plays (names invented: no file names them): its landing, its blow and the
    /// state that shows an icon.
    /// </summary>
    internal class Slot199IconsAnimationNameConvention
    {
        public string LandingName => "landing";

        public string BlowName => "blow";

        public string GetStateName(int icon) => $"state_{icon}";
    }
}
