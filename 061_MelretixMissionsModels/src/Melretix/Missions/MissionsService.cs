/*
 * Wraps a remote missions HTTP API. Each public method checks its identifier arguments, builds a
 * path under the features route, sends a GET or POST through the inherited HTTP service and maps
 * the parsed DTO to a model. Two private helpers send the request, and both pass the send through
 * WrapWithApiExceptionsAsync with the URL. The ParseStringResponse override then sorts the status
 * code into success, server error or unexpected status. Success bodies and error bodies both go
 * through TryDeserialize, so an unparseable body always surfaces as InvalidApiResponseException.
 * The class keeps no state of its own beyond one constant.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using Melretix.Api;
using Melretix.Api.Extensions;
using Melretix.Api.Exceptions;
using Melretix.Missions.Common;
using Melretix.Missions.Dtos.Common;
using Melretix.Missions.Mapping;
using Melretix.Missions.Models.Boosters;
using Melretix.Missions.Models.Campaigns;
using Melretix.Missions.Models.Features;
using Melretix.Missions.Models.Milestones;
using Melretix.Missions.Models.Missions;
using Melretix.Missions.Models.Rewards;
using Melretix.Missions.Exceptions;

namespace Melretix.Missions
{
    public class MissionsService : ApiServiceBase, IMissionsService
    {
        /// <summary>
        /// Every endpoint path starts with this prefix, followed by the feature id, and is then
        /// handed to CompleteUrl.
        /// </summary>
        private const string ApiRoute = "public/v1/features";

        public MissionsService(string serviceUrl, IHttpService httpService, IDtoFormatter dtoFormatter)
            : base(serviceUrl, httpService, dtoFormatter)
        {
        }

        public async Task<FeatureInfo> GetFeatureInfoAsync(string featureId, CancellationToken cancellationToken)
        {
            // Validation runs before the URL is built, so an id that is rejected here never
            // reaches the network.
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/info");

            var response = await MakeRequestAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false);

            // The body is read as FeatureInfoDto and only then converted to the public model, so a
            // status or parse failure throws before any mapping happens.
            return ParseStringResponse<Dtos.Features.FeatureInfoDto>(response).ToFeatureInfo();
        }

        public async Task<CampaignInfo> StartCampaignAsync(string featureId, string campaignConfigurationId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            campaignConfigurationId.ThrowIfNullOrWhiteSpace(nameof(campaignConfigurationId));

            // For example, feature "f1" and configuration "c9" give
            // "public/v1/features/f1/missions/campaignConfigurations/c9/commands/start".
            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/campaignConfigurations/{campaignConfigurationId}/commands/start");

            // This is a command, so it is sent as a POST, but it carries no request body.
            var response = await MakeRequestAsync(HttpMethod.Post, url, cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Campaigns.StartCampaignDto>(response).ToStartCampaignInfo();
        }

        public async Task<MissionPreview> CreateMissionPreviewAsync(string featureId, string missionConfigurationId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionConfigurationId.ThrowIfNullOrWhiteSpace(nameof(missionConfigurationId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/missionConfigurations/{missionConfigurationId}/commands/create");

            var response = await MakeRequestAsync(HttpMethod.Post, url, cancellationToken).ConfigureAwait(false);

            // The response is read as MissionPreviewsDto and mapped to a single MissionPreview.
            return ParseStringResponse<Dtos.Missions.MissionPreviewsDto>(response).ToMissionPreview();
        }

        public async Task<MissionInfo> GetMissionInfoAsync(string featureId, string missionId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionId.ThrowIfNullOrWhiteSpace(nameof(missionId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/{missionId}");

            var response = await MakeRequestAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false);

            // GetMissionInfoAsync and StartMissionAsync parse the same wrapper DTO with the same
            // mapper, so both return MissionInfo in the same shape.
            return ParseStringResponse<Dtos.Missions.MissionInfoWrapperDto>(response).ConvertToMissionInfo();
        }

        public async Task<MissionInfo> StartMissionAsync( string featureId, string missionPreviewId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionPreviewId.ThrowIfNullOrWhiteSpace(nameof(missionPreviewId));

            // The preview id from CreateMissionPreviewAsync takes the mission id's place in the
            // missions path.
            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/{missionPreviewId}/commands/start");

            var response = await MakeRequestAsync(HttpMethod.Post, url, cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Missions.MissionInfoWrapperDto>(response).ConvertToMissionInfo();
        }

        public async Task<MilestoneInfo> ActivateMilestoneAsync(string featureId, string missionId, string milestoneId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionId.ThrowIfNullOrWhiteSpace(nameof(missionId));
            milestoneId.ThrowIfNullOrWhiteSpace(nameof(milestoneId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/{missionId}/milestones/{milestoneId}/commands/activate");

            var response = await MakeRequestAsync(HttpMethod.Post, url, cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Milestones.MilestoneWrapperDto>(response).ToMilestoneInfo();
        }

        public async Task<BoosterInfo> ActivateBoosterAsync(string featureId, string boosterId, BoosterActivationInfo activationInfo, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            boosterId.ThrowIfNullOrWhiteSpace(nameof(boosterId));
            // activationInfo is the only object argument, and it is checked because it becomes the
            // request body.
            activationInfo.ThrowIfNull(nameof(activationInfo));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/boosters/{boosterId}/commands/activate");

            // This is the only call that sends a body: the model is first mapped to a request DTO,
            // then serialized in MakePostRequestWithBodyAsync.
            var response = await MakePostRequestWithBodyAsync(url, activationInfo.ToActivateBoosterRequestDto(), cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Boosters.ActivateBoosterResponseDto>(response).ToBoosterInfo();
        }

        public async Task<RewardInfo> CollectRewardAsync(string featureId, string missionId, string rewardId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionId.ThrowIfNullOrWhiteSpace(nameof(missionId));
            rewardId.ThrowIfNullOrWhiteSpace(nameof(rewardId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/{missionId}/rewards/{rewardId}/commands/collect");

            var response = await MakeRequestAsync(HttpMethod.Post, url, cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Rewards.CollectRewardDto>(response).CollectRewardToRewardInfo();
        }

        public async Task<MilestoneProgress> GetMilestoneProgressAsync(string featureId, string missionId, string milestoneId, CancellationToken cancellationToken)
        {
            featureId.ThrowIfNullOrWhiteSpace(nameof(featureId));
            missionId.ThrowIfNullOrWhiteSpace(nameof(missionId));
            milestoneId.ThrowIfNullOrWhiteSpace(nameof(milestoneId));

            var url = CompleteUrl($"{ApiRoute}/{featureId}/missions/{missionId}/milestones/{milestoneId}/progress");

            var response = await MakeRequestAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false);

            return ParseStringResponse<Dtos.Milestones.MilestoneProgressDto>(response).ToMilestoneProgress();
        }

        private async Task<HttpResponseWithStringContent> MakeRequestAsync(HttpMethod method, string url,
            CancellationToken token)
        {
            // Builds a request without content for whatever method is passed, including POST,
            // despite the variable's name.
            var get = new HttpRequest(method, url);
            // Status codes are not checked here; a response of any status is returned and judged
            // later by ParseStringResponse.
            return await HttpService.GetStringResponseAsync(get, token).WrapWithApiExceptionsAsync(url).ConfigureAwait(false);
        }

        private async Task<HttpResponseWithStringContent> MakePostRequestWithBodyAsync(string url, object body, CancellationToken token)
        {
            // DtoFormatter turns the body into a string, which is attached as JSON content, so the
            // same formatter handles both serialization and parsing.
            var post = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
            return await HttpService.GetStringResponseAsync(post, token).WrapWithApiExceptionsAsync(url).ConfigureAwait(false);
        }

        protected override T ParseStringResponse<T>(HttpResponseWithStringContent response)
        {
            // 200, 201 and 204 are parsed as T, 400 and 500 are read as a server error body, and
            // any other code throws ApiResponseException. For example, 404 takes the default
            // branch, while 500 goes to BuildError.
            switch (response.StatusCode)
            {
                case 200:
                case 201:
                case 204:
                    return TryDeserialize<T>(response);
                case 400:
                case 500:
                    // BuildError returns the exception to throw, but it can itself throw
                    // InvalidApiResponseException when the error body cannot be used.
                    throw BuildError(response);
                default:
                    throw new ApiResponseException(response);
            }
        }

        private MissionServiceException BuildError(HttpResponseWithStringContent response)
        {
            // A body that fails to parse throws inside TryDeserialize; a body that parses to null
            // is handled by the check below.
            var error = TryDeserialize<ServerErrorInfo>(response);
            if (error == null)
            {
                throw new InvalidApiResponseException(response, "Failed to parse result.", null);
            }

            // The server's code and message are copied from the error body, and the raw response
            // is kept with them.
            return new MissionServiceException(error.code, error.message, response);
        }

        private T TryDeserialize<T>(HttpResponseWithStringContent response)
        {
            try
            {
                // Any failure from the formatter, whatever its type, is rethrown as
                // InvalidApiResponseException with the original as the inner exception, so callers
                // see one exception type for bad bodies.
                return DtoFormatter.Deserialize<T>(response.Content);
            }
            catch (Exception exception)
            {
                throw new InvalidApiResponseException(response, "Failed to parse result.", exception);
            }
        }
    }
}
