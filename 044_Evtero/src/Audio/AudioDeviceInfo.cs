/*
 * Describes an audio device by the rendering API it is built on.
 */
namespace Evtero.Audio
{
    public struct AudioDeviceInfo
    {
        public AudioRenderingApi RenderingApi;
    }
}
