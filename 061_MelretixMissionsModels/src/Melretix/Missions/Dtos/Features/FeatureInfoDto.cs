/*
 * Server answer wrapping a feature; DtoMapping.ToFeatureInfo returns the inner feature.
 */
using Melretix.Missions.Models.Features;

namespace Melretix.Missions.Dtos.Features
{
    internal class FeatureInfoDto
    {
        public FeatureInfo feature;
    }
}
