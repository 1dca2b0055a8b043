/*
 * Footer component that keeps the free spins bet display and the busy-stop state in step with the
 * spin state machine. On each MakeRequest during free spins, and on recovery, it computes an
 * average-based bet from the spin response and pushes it to the typed footer. The End event clears
 * that bet. An animation event marks a feature as active until the next Stop, and while it is
 * active Decelerate keeps the footer in busy stop.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot205;

using System.Diagnostics.CodeAnalysis;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.SlotUi.Footer;

[SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Reviewed.")]
internal class Slot205FooterComponent : FooterWithGameStateMachine<Slot205Footer>,
    IListener<Slot205Events.AnimationOnSpinStarted>, IListener<Recovery>, IListener<End>
{
    private bool _isFeatureActive;
    private Slot205Footer _footerWithAverageBet;

    /// <summary>
    /// This reduces to both responses existing and the previous response having at least one free
    /// spin, whatever the current count is.
    /// </summary>
    private bool IsFreeSpins => this.CurrentResponse != null && this.PreviousResponse != null &&
                                ((this.PreviousResponse.FreeSpins.Count > 0 && this.CurrentResponse.FreeSpins.Count == 0) ||
                                 (this.PreviousResponse.FreeSpins.Count > 0 && this.CurrentResponse.FreeSpins.Count > 0));

    protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
    {
        // The typed reference is kept so that SetAverageBet can be reached. The cast assumes the
        // base factory builds a Slot205Footer.
        this._footerWithAverageBet = (Slot205Footer)base.CreateFooter(context, footerScene);
        return this._footerWithAverageBet;
    }

    public override void Subscribe()
    {
        base.Subscribe();
        this.GameStateMachine.MakeRequest.ParamedEntered += this.OnMakeRequest;
    }

    public override void Unsubscribe()
    {
        // The guard lets Unsubscribe run when no state machine is present.
        if (this.GameStateMachine != null)
        {
            this.GameStateMachine.MakeRequest.ParamedEntered -= this.OnMakeRequest;
        }

        base.Unsubscribe();
    }

    private void OnMakeRequest(SpinResponse current, SpinResponse previous)
    {
        if (this.IsFreeSpins)
        {
            this.SetFooterBet(current);
        }
    }

    public void Handle(Slot205Events.AnimationOnSpinStarted message)
    {
        this._isFeatureActive = true;
        this._footer.ToBusyStop();
    }

    public override void Handle(Stop message)
    {
        this._isFeatureActive = false;
        base.Handle(message);
    }

    public override void Handle(Decelerate message)
    {
        // While a feature animation runs, base deceleration handling is skipped until Stop clears
        // the flag.
        if (this._isFeatureActive)
        {
            this._footer.ToBusyStop();
            return;
        }

        base.Handle(message);
    }

    public void Handle(Recovery message)
    {
        // If CurrentResponse is null, IsFreeSpins is false and the response is never dereferenced,
        // so the regular bet is shown.
        this.SetFooterBet(this.CurrentResponse);
    }

    public void Handle(End message)
    {
        // Cleared so that any bet refresh after the free spins shows the regular bet again.
        this._footerWithAverageBet.SetAverageBet(0);
    }

    private void SetFooterBet(SpinResponse response)
    {
        // For example, AverageBet 2.5 with LinesCount 20 gives 50. Outside free spins the value is
        // 0, which falls back to the bet manager value.
        var featureBet = this.IsFreeSpins
            ? response.AverageBet * response.LinesCount
            : 0;
        var totalBet = featureBet > 0 ?  featureBet: this.MachineEnvironment.BetManager.TotalFeatureValue;

        // This must run before SetTotalBet, because SetTotalBet reads the stored average. Without
        // it, the truncated long would be shown instead of the double.
        this._footerWithAverageBet.SetAverageBet(featureBet);
        this._footerWithAverageBet.SetTotalBet((long)totalBet);
    }
}
