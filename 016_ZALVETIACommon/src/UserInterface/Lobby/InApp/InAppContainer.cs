/*
 * Wraps one user message and builds its picture as a sprite node, which it frees when disposed.
 * Subclasses await LoadSprite, which fetches a frame sheet from the message URL through the shared
 * image loader and wraps it in a WebImageNode.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.API.Model.LobbyService.InApp;
using Slots.Common.Models;

#pragma warning disable CS4014 // Так как этот вызов не ожидается, выполнение существующего метода продолжается до тех пор, пока вызов не будет завершен

namespace ZALVETIA.Common.UserInterface.Lobby.InApp
{
    public class InAppContainer : IDisposable
    {
        protected WebImageNode Sprite { get; private set; }
        public UserMessage Message { get; }

        private WebImageLoader _webImageLoader;
        private Game _game;

        protected InAppContainer(Game game, UserMessage message, WebImageLoader webImageLoader)
        {
            Message = message;
            _webImageLoader = webImageLoader;
            _game = game;
        }

        protected async Task<bool> LoadSprite()
        {
            var sheet = await _webImageLoader.LoadAsSpriteFrameSheet(Message.Url);
            if (sheet == null)
            {
                // Sprite stays null on this path, so callers must check the result before using
                // it; Dispose tolerates the null through the null-conditional call.
                return false;
            }
            Sprite = new WebImageNode(_game, _webImageLoader, true)
            {
                SpriteFrameSheetReference = sheet
            };
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            Sprite?.Dispose();
        }
    }
}
