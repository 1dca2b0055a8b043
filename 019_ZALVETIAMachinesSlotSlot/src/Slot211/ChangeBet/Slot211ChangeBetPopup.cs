/*
 * Change-bet popup built from a V3 scene that adds a cancel button to the base info popup.
 * Clicking cancel completes the popup's show task with false.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot211.ChangeBet;

using System.Diagnostics.CodeAnalysis;
using ZALVETIA.Machines.Slot.Components.PopupsComponents.InfoPopup.V2;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ContentSystem.Scenes;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;

[SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Components will be disposed from scene.")]
public class Slot211ChangeBetPopup : InfoPopup
{
    private ButtonNode _cancelButton;

    public Slot211ChangeBetPopup(MachineEnvironment machineEnvironment) : base(
        machineEnvironment,
        "slot/popups/change_bet/scene.object",
        SceneVersion.V3)
    {
    }

    public override void PostConstruction()
    {
        base.PostConstruction();

        // PostConstruction must run before Dispose, since Dispose uses this field.
        _cancelButton = SceneObject.FindById<ButtonNode>("cancel_button");
        _cancelButton.SubscribeOnClicked(OnCancelButtonClicked);
    }

    private void OnCancelButtonClicked()
    {
        // TrySetResult ignores clicks made after the show task has already completed.
        ShowCompletionSource.TrySetResult(false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The handler is removed only on explicit disposal, not on finalization.
            _cancelButton.UnsubscribeOnClicked(OnCancelButtonClicked);
        }

        base.Dispose(disposing);
    }
}
