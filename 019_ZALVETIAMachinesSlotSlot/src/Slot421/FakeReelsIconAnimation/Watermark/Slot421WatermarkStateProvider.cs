/*
 * Supplies one shared UI control of type T as the watermark visual for every item. InitializeAsync
 * creates the control from the scene id. GetWatermarkState ignores its argument and returns that
 * same control, or null before initialization completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Slot.Slot270;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark
{
    public class Slot421WatermarkStateProvider<T> : IWatermarkStateProvider<Slot270WaterItem>, IWatermarkInitializer, IDisposable
        where T : UiControl
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly string _sceneId;
        private T _watermarkUi;

        public Slot421WatermarkStateProvider(ISlotUiControlFactory controlFactory, string sceneId)
        {
            _controlFactory = controlFactory;
            _sceneId = sceneId;
        }

        public AbstractNode GetWatermarkState(Slot270WaterItem info)
        {
            return _watermarkUi;
        }

        public async Task InitializeAsync(CancellationToken token)
        {
            // The token is handed both to the factory and to the wrapper around the awaited task.
            _watermarkUi = await _controlFactory.CreateAndInitializeAsync<T>(token, _sceneId).WithCancellation(token);
        }

        /// <summary>
        /// Disposes the control only if its runtime type implements IDisposable; a null field is
        /// skipped by the null-conditional call.
        /// </summary>
        public void Dispose()
        {
            (_watermarkUi as IDisposable)?.Dispose();
        }
    }
}
