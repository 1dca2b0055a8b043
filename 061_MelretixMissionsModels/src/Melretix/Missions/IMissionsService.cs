/*
 * Every call is scoped by a feature id, takes a cancellation token and completes with the
 * resulting model.
 */
using System.Threading;
using System.Threading.Tasks;
using Melretix.Missions.Models.Boosters;
using Melretix.Missions.Models.Campaigns;
using Melretix.Missions.Models.Features;
using Melretix.Missions.Models.Milestones;
using Melretix.Missions.Models.Missions;
using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions
{
    /// <summary>
    /// Reads a feature's missions, campaigns and boosters, and sends the player's commands on them.
    /// </summary>
    public interface IMissionsService
    {
        Task<FeatureInfo> GetFeatureInfoAsync(string featureId, CancellationToken cancellationToken);
        /// <summary>
        /// Starts a campaign from a campaign configuration id and returns the created campaign.
        /// </summary>
        Task<CampaignInfo> StartCampaignAsync(string featureId, string campaignConfigurationId, CancellationToken cancellationToken);
        /// <summary>
        /// Takes a mission configuration id; the returned preview holds its missions as MissionInfo
        /// entries.
        /// </summary>
        Task<MissionPreview> CreateMissionPreviewAsync(string featureId, string missionConfigurationId, CancellationToken cancellationToken);
        Task<MissionInfo> GetMissionInfoAsync(string featureId, string missionId, CancellationToken cancellationToken);
        Task<MissionInfo> StartMissionAsync(string featureId, string missionPreviewId, CancellationToken cancellationToken);
        /// <summary>
        /// Milestones, rewards and milestone progress are all addressed under a mission id within
        /// the feature.
        /// </summary>
        Task<MilestoneInfo> ActivateMilestoneAsync(string featureId, string missionId, string milestoneId, CancellationToken cancellationToken);
        /// <summary>
        /// activationInfo carries the MissionId of the mission the booster is activated for.
        /// </summary>
        Task<BoosterInfo> ActivateBoosterAsync(string featureId, string boosterId, BoosterActivationInfo activationInfo, CancellationToken cancellationToken);
        Task<RewardInfo> CollectRewardAsync(string featureId, string missionId, string rewardId, CancellationToken cancellationToken);
        Task<MilestoneProgress> GetMilestoneProgressAsync(string featureId, string missionId, string milestoneId, CancellationToken cancellationToken);
    }
}
