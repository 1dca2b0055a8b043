/*
 * Each call builds its own HttpClient from the factory it was handed, posts a JSON body, and
 * parses the answer into a JObject. The caller's method then maps that object onto its response
 * type. A spin's result is read a second time as the slot's own result type, so that one call
 * shape serves every machine. The client, the request content and the response are all disposed
 * before the parsed answer is returned, so nothing of the connection outlives a call.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;

namespace Slots.Common.Plugin
{
    /// <summary>
    /// The game server's calls of a machine over HTTP: each posts JSON to games/SUBGAME/CALL on the
    /// server's url and reads the answer as the server's machine model; a refused call throws.
    /// </summary>
    public class GameService : IGameService
    {
        private readonly string _serverUrl;
        private readonly Func<HttpClient> _createClient;

        public GameService(string serverUrl, Func<HttpClient> createClient)
        {
            // Trimming keeps a single slash where Post joins the path: a url ending "api/" becomes
            // "api", so a spin of game 7 goes to "api/games/7/spin" and not "api//games/7/spin".
            _serverUrl = serverUrl.TrimEnd('/');
            _createClient = createClient;
        }

        public async Task<StartGameResponse> StartGameAsync(int subGameId, CancellationToken token = default)
        {
            // A null body is sent as "{}", never as an empty request.
            return (await Post(subGameId, "start", null, token)).ToObject<StartGameResponse>();
        }

        public async Task<SpinGameResponse> SpinAsync<TSpinResult>(int subGameId, int betId, long betValue, int linesCount,
            MultiplierData multiplierData, ApiRequest.Cheat cheat) where TSpinResult : SpinResult
        {
            // Without multiplier data the betMultiplier key is still sent, with a JSON null value.
            var answer = await Post(subGameId, "spin", new JObject
            {
                ["betId"] = betId,
                ["betValue"] = betValue,
                ["linesCount"] = linesCount,
                ["betMultiplier"] = multiplierData == null ? null : JObject.FromObject(multiplierData),
                ["cheat"] = cheat.ToString()
            });
            var response = answer.ToObject<SpinGameResponse>();
            // The first ToObject fills spinResult only as the declared type, so it is read again
            // as TSpinResult to keep that subclass's fields. An answer without a spinResult key
            // leaves it null.
            response.spinResult = answer["spinResult"]?.ToObject<TSpinResult>();
            return response;
        }

        public async Task<StartGameResponse> StateAsync(int subGameId)
        {
            return (await Post(subGameId, "state", null)).ToObject<StartGameResponse>();
        }

        public async Task<T> BonusAsync<T>(int selection, int subGameId, BonusAction action = BonusAction.Select,
            ApiRequest.Cheat cheat = ApiRequest.Cheat.None)
        {
            // The enums are sent by name, so BonusAction.Select goes as "Select".
            var answer = await Post(subGameId, "bonus", new JObject
            {
                ["selection"] = selection, ["action"] = action.ToString(), ["cheat"] = cheat.ToString()
            });
            return answer.ToObject<T>();
        }

        public Task CancelBonusRestore(int subGameId)
        {
            // The task ends once the server answers; the parsed answer is dropped.
            return Post(subGameId, "bonus/cancel", null);
        }

        private async Task<JObject> Post(int subGameId, string call, JObject body, CancellationToken token = default)
        {
            using (var client = _createClient())
            using (var content = new StringContent(body?.ToString(Formatting.None) ?? "{}", Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync($"{_serverUrl}/games/{subGameId}/{call}", content, token).ConfigureAwait(false))
            {
                // The body is read before the status is checked, so that a refusal's message can
                // carry the server's own text.
                var text = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"The game server refused {call} of game {subGameId}: {(int)response.StatusCode} {text}");
                }

                // An empty answer becomes an empty object, so ToObject yields a default-filled
                // response instead of a parse error. A JSON array or plain value here makes
                // JObject.Parse throw.
                return string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            }
        }
    }
}
