/*
 * Mounts a progress panel in the slot scene and switches it between base-game and free-spin modes.
 * ProcessEnvironment loads the subclass's scene and attaches it under the progress bar holder.
 * Initialize subscribes the two mode handlers to the slot state. OnSlotStarted calls one handler
 * directly, so the panel matches the mode the slot starts in. The non-generic class fixes the
 * panel type to IProgressPanel.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal abstract class Slot156ProgressPanelComponent : Slot156ProgressPanelComponent<IProgressPanel>
    {
        protected Slot156ProgressPanelComponent(IProgressPanel progressPanel, ISlotBonus progressBonus) : base(
            progressPanel, progressBonus)
        {
        }
    }

    internal abstract class Slot156ProgressPanelComponent<TProgressPanel> : ProgressPanelComponent<TProgressPanel>
        where TProgressPanel : IProgressPanel
    {
        protected abstract string ProgressPanelSceneName { get; }

        protected abstract void OnBaseGameStarted(SpinResponse spinResponse);
        protected abstract void OnFreeSpinsStarted(SpinResponse spinResponse);

        protected Slot156ProgressPanelComponent(TProgressPanel progressPanel, ISlotBonus progressBonus) : base(progressPanel, progressBonus)
        {
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            LoadProgressPanel();
        }

        public override void Initialize()
        {
            base.Initialize();
            MachineEnvironment.SlotState.StartFreeSpins += OnFreeSpinsStarted;
            MachineEnvironment.SlotState.StopFreeSpins += OnBaseGameStarted;
        }

        private void LoadProgressPanel()
        {
            var progressPanelObject = MachineEnvironment.ResourceFactory.Load<Evtero.Scene.V2.SceneObject>(ProgressPanelSceneName);
            var holder = MachineEnvironment.SlotScene.FindById<Evtero.Scene.V2.SceneObject>("progress_bar_holder");
            holder.AddChild(progressPanelObject);
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            if (MachineEnvironment.SlotState.IsFreespins)
            {
                // No spin response exists yet at start, so null is passed and handlers must accept
                // it.
                OnFreeSpinsStarted(null);
                return;
            }
            OnBaseGameStarted(null);
        }

        public override void Unsubscribe()
        {
            // Detaches the same two handlers Initialize attached, so the slot state stops calling
            // this component.
            MachineEnvironment.SlotState.StartFreeSpins -= OnFreeSpinsStarted;
            MachineEnvironment.SlotState.StopFreeSpins -= OnBaseGameStarted;
            base.Unsubscribe();
        }
    }
}
