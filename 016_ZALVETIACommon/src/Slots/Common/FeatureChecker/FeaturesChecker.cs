using System;
using Slots.Common.Config;

namespace Slots.Common.FeatureChecker
{
    /// <summary>
    /// The features that the dynamic config's features section turns on (features:NAME true, NAME
    /// the feature's name; keys invented, none set is off). The config is read at the start, so the
    /// status is known from then on: a listener is told it as it subscribes.
    /// </summary>
    public class FeaturesChecker : IFeaturesChecker
    {
        private readonly IDynamicConfig _dynamicConfig;

        public FeaturesChecker(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public event Action OnFeaturesStatusUpdated
        {
            add => value?.Invoke();
            remove { }
        }

        public bool IsEnabled(FeatureType feature) => _dynamicConfig.GetValueSafe<bool>("features:" + feature);
    }
}
