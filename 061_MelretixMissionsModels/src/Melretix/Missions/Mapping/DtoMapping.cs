/*
 * Extension methods that turn the wire DTOs into the public models: six return the wrapped field,
 * two build a new model around an array, and one goes the other way for the booster request.
 */
using Melretix.Missions.Dtos.Boosters;
using Melretix.Missions.Dtos.Campaigns;
using Melretix.Missions.Dtos.Features;
using Melretix.Missions.Dtos.Milestones;
using Melretix.Missions.Dtos.Missions;
using Melretix.Missions.Dtos.Rewards;
using Melretix.Missions.Models.Boosters;
using Melretix.Missions.Models.Campaigns;
using Melretix.Missions.Models.Features;
using Melretix.Missions.Models.Milestones;
using Melretix.Missions.Models.Missions;
using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions.Mapping
{
    /// <summary>
    /// Unwraps the server's answers into the models, and wraps the booster activation into its
    /// request. An empty answer (null) gives null.
    /// </summary>
    internal static class DtoMapping
    {
        /// <summary>
        /// Null-conditional access: a null DTO and a DTO with a null field both give null.
        /// </summary>
        public static FeatureInfo ToFeatureInfo(this FeatureInfoDto dto) => dto?.feature;

        public static CampaignInfo ToStartCampaignInfo(this StartCampaignDto dto) => dto?.campaign;

        /// <summary>
        /// A null array inside a present DTO is passed on, so Missions may be null.
        /// </summary>
        public static MissionPreview ToMissionPreview(this MissionPreviewsDto dto) =>
            dto == null ? null : new MissionPreview { Missions = dto.missions };

        public static MissionInfo ConvertToMissionInfo(this MissionInfoWrapperDto dto) => dto?.mission;

        public static MilestoneInfo ToMilestoneInfo(this MilestoneWrapperDto dto) => dto?.milestone;

        /// <summary>
        /// Same rule as ToMissionPreview: a null DTO gives null, while a null tasks array gives a
        /// progress with null Tasks.
        /// </summary>
        public static MilestoneProgress ToMilestoneProgress(this MilestoneProgressDto dto) =>
            dto == null ? null : new MilestoneProgress { Tasks = dto.tasks };

        public static BoosterInfo ToBoosterInfo(this ActivateBoosterResponseDto dto) => dto?.booster;

        public static RewardInfo CollectRewardToRewardInfo(this CollectRewardDto dto) => dto?.reward;

        /// <summary>
        /// info must not be null; it is dereferenced without a check, unlike the DTO mappings
        /// above.
        /// </summary>
        public static ActivateBoosterRequestDto ToActivateBoosterRequestDto(this BoosterActivationInfo info) =>
            new ActivateBoosterRequestDto { missionId = info.MissionId };
    }
}
