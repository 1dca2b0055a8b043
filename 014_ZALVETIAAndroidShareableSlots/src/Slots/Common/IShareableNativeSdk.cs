using Evtero.Scene.V3;

namespace Slots.Common
{
    /// <summary>
    /// The shareable slots' native SDK: its app's life, scripts and functions, frames, touches and
    /// the events its containers raise.
    /// </summary>
    public interface IShareableNativeSdk
    {
        void NativeInitApp();
        void NativeReloadApp();
        void NativeDestroyApp();
        void NativeBackPressed();
        bool NativeExecuteScript(string script);
        bool NativeExecuteFunction(string functionName, params object[] args);
        void NativeUpdate(double timeMs);
        void NativeRender(ContainerNode node);
        void NativePause();
        void NativeResume();
        void SubscribeToEvent(string containerId, string topic, string @event, SharedSlotEventHandler eventHandler, bool once);
        void SubscribeToEventAsync(string containerId, string topic, string @event, SharedSlotEventHandler eventHandler, bool once);
        void SubscribeToCustomEvent(string containerId, string topic, string @event, SharedSlotEventHandler eventHandler, string customPayload);
        void ResolvePromise(int promiseId, string jsonResult);
        void OnScreenTouchUp(float screenLocationX, float screenLocationY);
        void OnScreenTouchDown(float screenLocationX, float screenLocationY);
        void OnScreenTouchMove(float screenLocationX, float screenLocationY);
        void OnScreenSizeUpdated(int width, int height);
    }

    /// <summary>
    /// A callback the native SDK calls with its argument (read through the SDK's argument helpers).
    /// </summary>
    public delegate void NativeEventHandler(long argument);
}
