/*
 * Posts login-tracking data for iOS, Android, Windows and web clients and publishes a metronome
 * event for each outcome. Each public method fixes a path, builds the full URL for the event and
 * awaits the shared TrackLoginAsync. That method serializes the body to JSON, posts it through the
 * base HttpService and validates the reply. On success a call event is published. On any
 * exception, cancellation included, a failed event carrying the exception is published and the
 * exception is rethrown.
 */
using Melretix.Metronome.Abstractions;
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Serialization;
using UserService.API.InstallationTrackingService.Models;
using UserService.API.Metronome.Events.InstallationTracking;

namespace UserService.API.InstallationTrackingService
{
    public class InstallationTrackingServiceApi : UserServiceApiBase, IInstallationTrackingService
    {
        /// <summary>
        /// Hides the base ServiceName with new; the request paths below are literals and do not use
        /// it.
        /// </summary>
        public new const string ServiceName = "installation-tracking-service";

        public InstallationTrackingServiceApi(
            string baseUrl,
            IHttpService httpService,
            IDtoFormatter jsonSerializer) :
            base(baseUrl, httpService, jsonSerializer)
        {
        }

        public async Task TrackIosLoginAsync(TrackIOSLoginRequestBody parameters, CancellationToken cancellationToken)
        {
            // TrackLoginAsync calls CompleteUrl on this relative path itself; the url below is
            // built only for the events.
            var methodPath = $"/login-tracking-service/public/v2/track/ios";
            var url = CompleteUrl(methodPath);
            try
            {
                await TrackLoginAsync(methodPath, parameters, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                // Published before the rethrow, so every failure, cancellation included, is
                // reported with the URL, body and exception. "throw;" keeps the original stack
                // trace.
                MetronomeManager.Publish(new TrackIosLoginCallFailed(url, parameters,ex));
                throw;
            }
            // Reached only when TrackLoginAsync finished without throwing.
            MetronomeManager.Publish(new TrackIosLoginCall(url, parameters));
        }

        public async Task TrackAndroidLoginAsync(TrackAndroidLoginRequestBody parameters,
            CancellationToken cancellationToken)
        {
            var methodPath = $"/login-tracking-service/public/v2/track/android";
            var url = CompleteUrl(methodPath);
            try
            {
                await TrackLoginAsync(methodPath, parameters, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                // As on the other platforms, the failure event is sent before the exception is
                // rethrown.
                MetronomeManager.Publish(new TrackAndroidLoginCallFailed(url, parameters, ex));
                throw;
            }
            // Same success path as iOS, with the Android event type.
            MetronomeManager.Publish(new TrackAndroidLoginCall(url, parameters));
        }

        public async Task TrackWindowsLoginAsync(TrackWindowsLoginRequestBody parameters,
            CancellationToken cancellationToken)
        {
            var methodPath = $"/login-tracking-service/public/v2/track/windows";
            var url = CompleteUrl(methodPath);
            try
            {
                await TrackLoginAsync(methodPath, parameters, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new TrackWindowsLoginCallFailed(url, parameters, ex));
                throw;
            }
            MetronomeManager.Publish(new TrackWindowsLoginCall(url, parameters));
        }

        public async Task TrackWebLoginAsync(TrackWebLoginRequestBody parameters, CancellationToken cancellationToken)
        {
            var methodPath = $"/login-tracking-service/public/v2/track/web";
            var url = CompleteUrl(methodPath);
            try
            {
                await TrackLoginAsync(methodPath, parameters, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new TrackWebLoginCallFailed(url, parameters, ex));
                throw;
            }
            MetronomeManager.Publish(new TrackWebLoginCall(url, parameters));
        }

        /// <summary>
        /// Shared by all four platforms. The url parameter receives a relative method path, which
        /// is completed here before the POST.
        /// </summary>
        private async Task TrackLoginAsync(string url, object requestBody, CancellationToken cancellationToken)
        {
            var httpRequest =
                new Telrania.Http.Request.HttpRequest(Telrania.Http.Request.HttpMethod.Post,
                        CompleteUrl(url))
                    .WithJsonContent(DtoFormatter.Serialize(requestBody));
            // Unlike the consent calls, the response task is awaited directly, without
            // WrapWithApiExceptionsAsync.
            var response = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).ConfigureAwaitSafe(false);
            // Every platform passes the same name, TrackLogin, to validation.
            ValidateResponse(response, "TrackLogin");
        }
    }
}
