/*
 * Declares loading a scene from a file, with key defaulting to "root".
 */
using Evtero.Scene.V3;

namespace MinigameEngine.Infrastructure.Interface
{
    public interface IResourceManager
    {
        ContainerNode LoadScene(string sceneFile, string key = "root");
    }
}
