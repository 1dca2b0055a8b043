using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The free spins' flying coins: one taken back after its flight serves the next, else a new one is loaded
    /// ("slot/fly_coin.object", an invented name) into the slot's scene.
    /// </summary>
    public class Slot119FlyObjectProvider
    {
        private const string FlyObjectPath = "slot/fly_coin.object";

        private readonly Stack<GameComponent> _flyObjects = new Stack<GameComponent>();
        private readonly IResourceFactory _resourceFactory;
        private readonly GameComponent _scene;
        private readonly SceneVersion _sceneVersion;

        public Slot119FlyObjectProvider(IResourceFactory resourceFactory, GameComponent scene, SceneVersion sceneVersion)
        {
            _resourceFactory = resourceFactory;
            _scene = scene;
            _sceneVersion = sceneVersion;
        }

        public GameComponent Pop()
        {
            if (_flyObjects.Count > 0)
            {
                return _flyObjects.Pop();
            }

            var flyObject = Shared.Utils.Load(_resourceFactory, FlyObjectPath, _sceneVersion);
            _scene.AddChild(flyObject);
            return flyObject;
        }

        public void Push(GameComponent flyObject)
        {
            _flyObjects.Push(flyObject);
        }
    }
}
