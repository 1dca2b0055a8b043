/*
 * Total win animation component that keeps the base initialization but detaches one free-spins
 * handler and does nothing in Run.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Components;

internal class Slot442TotalWinAnimationComponentNew : SlotCommon.TotalWinAnimationComponentNew
{
	public Slot442TotalWinAnimationComponentNew(IFooterWithTotalWin footer,
		IFooterFreeSpinsTotalWinController totalWinController, IFaceliftFeatureChecker faceliftFeatureChecker) : base(
		footer, totalWinController, faceliftFeatureChecker)
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		// This runs after base.Initialize, so it removes the handler subscribed at that point.
		_slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
	}

	/// <summary>
	/// The body is empty, so nothing plays and the awaiter is left untouched.
	/// </summary>
	public override void Run(Awaiter<bool> awaiter)
	{
	}
}
