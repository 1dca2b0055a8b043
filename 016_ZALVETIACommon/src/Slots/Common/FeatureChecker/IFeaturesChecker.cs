using System;

namespace Slots.Common.FeatureChecker
{
    /// <summary>
    /// Answers whether the server turned a feature on for the user, and tells when that changes.
    /// </summary>
    public interface IFeaturesChecker
    {
        event Action OnFeaturesStatusUpdated;

        bool IsEnabled(FeatureType feature);
    }
}
