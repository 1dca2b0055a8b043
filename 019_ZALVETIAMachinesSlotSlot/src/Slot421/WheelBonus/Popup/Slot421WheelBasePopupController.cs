/*
 * Generic lifecycle for a single wheel popup. OnInitializeAsync builds the popup through the UI
 * control factory, passing the stage's cancellation token and the id parameter, and then
 * InitializePopup hooks its Closed and OnOpened events. OnStart shows the popup as a modal on the
 * current stage screen. Once the popup reports it is open, the controller plays show, idle and
 * hide in that order and then closes it. Completion is reported both when Closed fires and when
 * the modal call returns. Cancellation of the stage token is caught at each step and treated as an
 * ordinary end.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Components;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.Scene;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421WheelBasePopupController<TPopup, TParams> :
    ControllerWithResultBase
    where TPopup : PopupV3Layout<Evtero.Unit>, ISlot421WheelPopup
{
    private readonly ISlotUiControlFactory _controlFactory;
    private readonly IStageHolder _stageHolder;
    /// <summary>
    /// Passed to the control factory when the popup is created; subclasses pass a fixed string
    /// here.
    /// </summary>
    private readonly TParams _id;
    private TPopup? _popup;

    public Slot421WheelBasePopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, TParams id)
    {
        _controlFactory = controlFactory;
        _stageHolder = stageHolder;
        _id = id;
    }

    protected override async Task OnInitializeAsync()
    {
        try
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;

            // If the stage is already cancelled, no popup is created and _popup stays null, so
            // OnStart and OnDispose return at once.
            if (token.IsCancellationRequested)
            {
                return;
            }

            _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(token, _id);
            InitializePopup(_popup);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Subclasses override this to fill in content and must call the base method to keep the event
    /// hooks.
    /// </summary>
    protected virtual void InitializePopup(TPopup popup)
    {
        popup.Closed += OnClosed;
        popup.OnOpened += OnPopupOpened;
    }

    /// <summary>
    /// The sequence runs one step after another: show, then idle, then hide. The finally block
    /// closes the popup even when a step is cancelled, so Closed still fires.
    /// </summary>
    private async void OnPopupOpened()
    {
        try
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;

            await _popup!.ShowAsync(token);
            await _popup.IdleAsync(token);
            await _popup.HideAsync(token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _popup!.Close();
        }
    }

    private void OnClosed() => Complete(Evtero.Unit.Nothing);

    protected override async void OnStart()
    {
        if (_popup == null)
        {
            return;
        }
        
        try
        {
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
        }
        catch (OperationCanceledException)
        {
        }

        // This is reached after the modal call ends, whether normally or by cancellation, so the
        // controller completes even if Closed never fires.
        Complete(Evtero.Unit.Nothing);
    }

    protected override void OnStop()
    {
    }

    /// <summary>
    /// Both handlers are detached before the popup is disposed, so no event reaches this controller
    /// afterwards.
    /// </summary>
    protected override void OnDispose()
    {
        if (_popup == null)
        {
            return;
        }

        _popup.Closed -= OnClosed;
        _popup.OnOpened -= OnPopupOpened;
        _popup.Dispose();
    }
}
