/*
 * Builds the request bodies sent when a login is tracked. Device and identifier fields come from
 * the authentication context, and app-level details come from IClientInfo. The base method awaits
 * the Appsflyer id and fills a TrackLoginRequestBody. Each platform method builds that base body
 * first and then wraps it with its own platform id. The Android and iOS bodies also take the
 * device RAM total as a separate argument, while the Windows body takes only its Udid and the base
 * body.
 */
using System;
using System.Threading.Tasks;
using UserService.API.InstallationTrackingService.Models;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.Authentication.Ios;
using UserService.Authentication.Windows;

namespace UserService.Mappers
{
    public static class AuthenticationContextToTrackLoginRequestBodyMapper
    {
        /// <summary>
        /// clientType and clientTime are copied as given, with no formatting here. A null Link
        /// leaves both link and linkType null.
        /// </summary>
        public static async Task<TrackLoginRequestBody> ToTrackLoginRequestBodyAsync(this IAuthenticationContext context,
            IClientInfo clientInfo,
            string clientType,
            string clientTime)
        {
            // The id is awaited before the body is built, so if fetching it fails, no body is
            // returned.
            var appsflyerId = await clientInfo.GetAppsflyerIdAsync();

            return new TrackLoginRequestBody
            {
                idForAdvertiser = context.IdForAdvertiser,
                clientType = clientType,
                clientTime = clientTime,
                guid = context.Guid,
                link = clientInfo.Link?.Url,
                linkType = clientInfo.Link?.Type,
                appsflyerId = appsflyerId,
                carrier = context.Carrier,
                deviceManufacturerName = context.DeviceManufacturerName,
                deviceModelName = context.DeviceModelName,
                deviceName = context.DeviceName,
                deviceRam = clientInfo.DeviceRamTotal,
                osName = context.OsName,
                osVersion = context.OsVersion,
                ouid = context.OpenUdid,
                wifi = context.Wifi
            };
        }

        public static async Task<TrackAndroidLoginRequestBody> ToTrackAndroidLoginRequestBodyAsync(this IAndroidAuthenticationContext context,
            IClientInfo clientInfo,
            string clientType,
            string clientTime)
        {
            // The shared fields are read from this same context object, so the platform body and
            // its base body describe one device.
            var request = await context.ToTrackLoginRequestBodyAsync(clientInfo, clientType, clientTime);
            return new TrackAndroidLoginRequestBody(context.AndroidId, clientInfo.DeviceRamTotal, request);
        }

        public static async Task<TrackIOSLoginRequestBody> ToTrackIosLoginRequestBodyAsync(this IIosAuthenticationContext context,
            IClientInfo clientInfo,
            string clientType,
            string clientTime)
        {
            var request = await context.ToTrackLoginRequestBodyAsync(clientInfo, clientType, clientTime);
            return new TrackIOSLoginRequestBody(context.IdForVendor, clientInfo.DeviceRamTotal, request);
        }

        public static async Task<TrackWindowsLoginRequestBody> ToTrackWindowsLoginRequestBodyAsync(this IWindowsAuthenticationContext context,
            IClientInfo clientInfo,
            string clientType,
            string clientTime)
        {
            var request = await context.ToTrackLoginRequestBodyAsync(clientInfo, clientType, clientTime);
            return new TrackWindowsLoginRequestBody(context.Udid, request);
        }
    }
}
