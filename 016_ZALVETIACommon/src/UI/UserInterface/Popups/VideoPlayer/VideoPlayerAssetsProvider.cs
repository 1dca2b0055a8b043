/*
 * Reads video player settings from dynamic config under a fixed asset key and settings name,
 * expecting an array. SingleOrDefault returns null when the array is null or empty and throws when
 * it holds more than one entry.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.DynamicAssets.Provider;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    public class VideoPlayerAssetsProvider : IVideoPlayerAssetsProvider
    {
        private const string AssetKey = "VideoPlayer_PlayerSettings";
        private const string PlayerSettings = "Config_Settings";

        private readonly IDynamicConfigProvider _dynamicConfigProvider;

        public VideoPlayerAssetsProvider(IDynamicConfigProvider dynamicConfigProvider)
        {
            _dynamicConfigProvider = dynamicConfigProvider;
        }

        public async Task<VideoPlayerSettingsDto> GetVideoSettingsAsync(CancellationToken cancellationToken)
        {
            var dtos = await _dynamicConfigProvider.GetDynamicAssetsConfigAsync<VideoPlayerSettingsDto[]>(AssetKey, PlayerSettings, cancellationToken);
            return dtos?.SingleOrDefault();
        }
    }
}
