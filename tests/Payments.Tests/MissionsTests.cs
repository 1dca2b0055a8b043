/*
 * Tests MissionsService against a local TestServer whose handler routes by request path. The
 * feature info and mission m1 always get fixed JSON, and any other path gets whatever _answer
 * holds, so a test sets _answer just before the call it checks. The server records the requests it
 * receives, and tests read those records for the method, path and body. They also use them to
 * prove that argument checks fail before any request is sent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Http.Tests;
using Melretix.Api.Exceptions;
using Melretix.Missions;
using Melretix.Missions.Exceptions;
using Melretix.Missions.Models.Boosters;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;

namespace Payments.Tests
{
    public class MissionsTests : IDisposable
    {
        /// <summary>
        /// Path prefix of every feature call the service makes for feature f1.
        /// </summary>
        private const string Feature = "/public/v1/features/f1";

        /// <summary>
        /// One active mission, one campaign that lists it, and one available booster.
        /// </summary>
        private const string FeatureJson = "{\"feature\":{\"id\":\"f1\"," +
            "\"missions\":[{\"id\":\"m1\",\"missionConfigurationId\":\"mc1\",\"status\":\"ACTIVE\",\"lifespan\":{\"end\":\"2026-12-31T00:00:00Z\"}}]," +
            "\"campaigns\":[{\"id\":\"c1\",\"configurationId\":\"cc1\",\"status\":\"ACTIVE\",\"missions\":[{\"id\":\"m1\"}]}]," +
            "\"boosters\":[{\"id\":\"b1\",\"type\":\"DOUBLE_PROGRESS\",\"status\":\"AVAILABLE\"}]}}";

        /// <summary>
        /// One milestone with a threshold of 10, whose reward bundle holds skuId 3, and one task
        /// whose goal is 25 spins.
        /// </summary>
        private const string MissionJson = "{\"mission\":{\"id\":\"m1\",\"milestones\":[{\"id\":\"ms1\",\"thresholds\":[{\"value\":10," +
            "\"reward\":{\"id\":\"r1\",\"bundle\":{\"skusInfo\":[{\"skuId\":3,\"skuData\":{\"coins\":500}}]}}}]," +
            "\"tasks\":[{\"taskId\":\"t1\",\"goal\":{\"values\":[{\"propertyName\":\"spins\",\"value\":25}]}}]}]}}";

        private string _answer;
        private readonly TestServer _server;
        private readonly IHttpService _http = new NetHttpServiceBuilder().Build();
        private readonly IMissionsService _missions;

        public MissionsTests()
        {
            // The fixed routes come first in the switch, so _answer is used only for paths other
            // than info and mission m1.
            _server = new TestServer(r => r.Path switch
            {
                Feature + "/info" => TestServer.Reply(200, FeatureJson),
                Feature + "/missions/m1" => TestServer.Reply(200, MissionJson),
                _ => _answer
            });
            _missions = new MissionsService(_server.Url + "/", _http, new JsonDtoFormatter());
        }

        [Fact]
        public async Task Missions_campaigns_and_boosters_are_read_and_a_booster_activated()
        {
            var feature = await _missions.GetFeatureInfoAsync("f1", CancellationToken.None);

            var mission = Assert.Single(feature.Missions);
            // The lifespan end is parsed into a nullable date, hence .Value before its year.
            Assert.Equal(("m1", "mc1", 2026), (mission.Id, mission.MissionConfigurationId, mission.Lifespan.End.Value.Year));
            Assert.Equal(("c1", "cc1", "m1"), (feature.Campaigns[0].Id, feature.Campaigns[0].ConfigurationId, feature.Campaigns[0].Missions[0].Id));
            Assert.Equal(("b1", "AVAILABLE"), (feature.Boosters[0].Id, feature.Boosters[0].Status));

            var info = await _missions.GetMissionInfoAsync("f1", "m1", CancellationToken.None);
            var milestone = Assert.Single(info.Milestones);
            // The same JSON integers are read as a double for the threshold and a long for the
            // goal value.
            Assert.Equal((10d, 3), (milestone.Thresholds[0].Value, milestone.Thresholds[0].Reward.Bundle.SkusInfo[0].SkuId));
            Assert.Equal(25L, milestone.Tasks[0].Goal.Values[0].Value);

            // Replaces the fallback reply so that the activate call gets back the booster as
            // ACTIVE.
            _answer = TestServer.Reply(200, "{\"booster\":{\"id\":\"b1\",\"type\":\"DOUBLE_PROGRESS\",\"status\":\"ACTIVE\"}}");
            var booster = await _missions.ActivateBoosterAsync("f1", "b1", new BoosterActivationInfo { MissionId = "m1" }, CancellationToken.None);

            Assert.Equal(("b1", "ACTIVE"), (booster.Id, booster.Status));
            // The activation is the last call made, so it is the last recorded request. Its body
            // is the BoosterActivationInfo serialized as JSON.
            var request = _server.Requests.Last();
            Assert.Equal(("POST", Feature + "/boosters/b1/commands/activate", "{\"missionId\":\"m1\"}"), (request.Method, request.Path, request.Body));
        }

        [Fact]
        public async Task Error_answers_end_in_the_exceptions_their_status_maps_to()
        {
            // A 400 with a code and message becomes MissionServiceException, which carries both
            // along with the response status.
            _answer = TestServer.Reply(400, "{\"code\":\"BOOSTER_EXPIRED\",\"message\":\"expired\"}");
            var refused = await Assert.ThrowsAsync<MissionServiceException>(() => _missions.StartCampaignAsync("f1", "cc1", CancellationToken.None));
            Assert.Equal(("BOOSTER_EXPIRED", "expired", 400), (refused.Code, refused.Message, refused.Response.StatusCode));

            // A 500 with an HTML body cannot be read as an error object, so the call ends in
            // InvalidApiResponseException.
            _answer = TestServer.Reply(500, "<html>down</html>", "text/html");
            await Assert.ThrowsAsync<InvalidApiResponseException>(() => _missions.CollectRewardAsync("f1", "m1", "r1", CancellationToken.None));

            // A 404 with the same error shape stays a plain ApiResponseException. Of the statuses
            // tried here, only 400 maps to MissionServiceException.
            _answer = TestServer.Reply(404, "{\"code\":\"X\",\"message\":\"y\"}");
            var notFound = await Assert.ThrowsAsync<ApiResponseException>(() => _missions.GetMilestoneProgressAsync("f1", "m1", "ms1", CancellationToken.None));
            Assert.IsNotType<MissionServiceException>(notFound);

            // A 204 with an empty body yields null, not an error.
            _answer = TestServer.Reply(204, "");
            Assert.Null(await _missions.ActivateMilestoneAsync("f1", "m1", "ms1", CancellationToken.None));
        }

        [Fact]
        public async Task An_error_answer_with_an_empty_body_ends_in_InvalidApiResponseException()
        {
            // An error status with nothing to parse fails the same way as an unreadable body.
            _answer = TestServer.Reply(500, "");

            await Assert.ThrowsAsync<InvalidApiResponseException>(() => _missions.CollectRewardAsync("f1", "m1", "r1", CancellationToken.None));
        }

        [Fact]
        public async Task Blank_ids_and_a_missing_activation_are_refused_before_any_request()
        {
            // A whitespace-only id and a null feature id throw ArgumentException, and a null
            // activation throws ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentException>(() => _missions.CreateMissionPreviewAsync("f1", " ", CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => _missions.StartMissionAsync(null, "p1", CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentNullException>(() => _missions.ActivateBoosterAsync("f1", "b1", null, CancellationToken.None));

            // No request was recorded, so every check ran before the service touched the network.
            Assert.Empty(_server.Requests);
        }

        public void Dispose()
        {
            // Both the server and the HTTP service belong to this test instance.
            _server.Dispose();
            _http.Dispose();
        }
    }
}
