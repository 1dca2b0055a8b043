/*
 * Bridges to a shared-slot SDK that hosts string-named containers. A container is created
 * asynchronously, then loaded with its size, asset paths and gateway URL, and kept running by
 * per-frame update and draw calls. Messages flow both ways: handlers are subscribed per topic and
 * event, events are dispatched with string payloads, and the SDK's promises are answered by
 * numeric id with JSON. Screen touches are forwarded as coordinates, and Pause, Resume and Dispose
 * control its lifetime.
 */
using System;
using System.Threading.Tasks;
using Slots.Common;

namespace ZALVETIA.Machines.Shared.SharedSlot.Sdk
{
    public interface ISharedSlotSdkCommunicator : IDisposable
    {
        Task CreateContainer();
        void LoadContainer(string containerId, int clientWidth, int clientHeight, int assetsHeight, string assetsPath, string machineBundlePath, string gatewayUrl, bool withSounds);
        void SubscribeToEvent(string containerId, string topic, string @event, SharedSlotEventHandler handler, bool once);
        void SubscribeToEventAsync(string containerId, string topic, string @event, SharedSlotEventHandler handler, bool once);
        void DispatchContainerEvent(string containerId, string topic, string eventName, string payload);
        void UpdateContainer(string containerId, double timeMs, bool isInitialized);
        void DrawContainer(string containerId, string rendererState);
        void DestroyContainer(string containerId);
        void OnScreenTouchUp(float screenLocationX, float screenLocationY);
        void OnScreenTouchDown(float screenLocationX, float screenLocationY);
        void OnScreenTouchMove(float screenLocationX, float screenLocationY);
        void ResolvePromise(int promiseId, string jsonResult);
        void Pause();
        void Resume();
    }
}
