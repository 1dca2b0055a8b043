using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    /// <summary>Loads the player's avatar picture as a sprite of the given size (the host hands it to the game).</summary>
    public interface IUserAvatarLoader : IDisposable
    {
        Task<SpriteNode> LoadAsync(Size size);
    }
}
