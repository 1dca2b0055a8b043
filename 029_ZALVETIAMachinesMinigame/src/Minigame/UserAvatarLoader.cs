using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Models;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    /// <summary>
    /// Loads the player's picture from the web, at the address the session's user info gives for the size asked
    /// (UserInfo.PictureUri), as a sprite of that size; null where the user has no picture or it could not be
    /// loaded, so that the game keeps its placeholder. The game that takes it owns the sheet it is given.
    /// </summary>
    public class UserAvatarLoader : IUserAvatarLoader
    {
        private readonly SlotsGame _game;
        private readonly GameSession _gameSession;
        private readonly WebImageLoader _loader;

        public UserAvatarLoader(SlotsGame game, GameSession gameSession)
        {
            _game = game;
            _gameSession = gameSession;
            _loader = new WebImageLoader(game);
        }

        public async Task<SpriteNode> LoadAsync(Size size)
        {
            var uri = _gameSession.UserInfo.PictureUri?.Invoke(size);
            var sheet = await _loader.LoadAsSpriteFrameSheet(uri, false, CancellationToken.None);
            if (sheet == null)
            {
                return null;
            }
            var avatar = new SpriteNode(_game, null) { BoundingRect = new Rectangle(0, 0, size.Width, size.Height) };
            avatar.SpriteRenderer.SpriteFrameSheet = sheet;
            return avatar;
        }

        public void Dispose()
        {
            _loader.Dispose();
        }
    }
}
