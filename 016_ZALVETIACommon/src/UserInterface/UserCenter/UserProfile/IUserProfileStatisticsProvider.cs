using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// The user's statistics for the profile's highlights: at most count of them, of the kinds named (the stat slots'
    /// state ids).
    /// </summary>
    public interface IUserProfileStatisticsProvider
    {
        IReadOnlyList<UserProfileHighlight> GetHighlights(IReadOnlyList<string> kinds, int count);
    }

    /// <summary>
    /// One highlight: its kind (a stat slot's state), its value and the days it counts over.
    /// </summary>
    public class UserProfileHighlight
    {
        public string State { get; set; }

        public double Value { get; set; }

        public string Days { get; set; }
    }
}
