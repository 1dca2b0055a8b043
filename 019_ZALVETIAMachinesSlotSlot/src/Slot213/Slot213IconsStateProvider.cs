/*
 * Maps a state string to an icon state number; JUST_ADDED and UN_BROKEN share one value, and
 * HALF_BROKEN and BROKEN share another.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    public class Slot213IconsStateProvider
    {
        public int GetIconState(string state)
        {
            switch (state)
            {
                case "JUST_ADDED":
                    return 13;
                case "UN_BROKEN":
                    return 13;
                case "HALF_BROKEN":
                    return 14;
                case "BROKEN":
                    return 14;
                case "FULL_BROKEN":
                    return 15;
                // Any other string, including null, returns -1.
                default:
                    return -1;
            }
        }
    }
}
