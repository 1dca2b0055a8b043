/*
 * Declares the contract a slot machine plugin offers its host: one call the host makes when a
 * minigame ends, and events the plugin raises for bonus games, coin purchases, popup closings,
 * extra wins, level changes, spins and paytable visits. CloseReason tells a default close from one
 * made by going back.
 */
using System;
using ReelsEngine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines
{
	public enum CloseReason
	{
		Default,
		ByBack
	}

	public interface ISlotPlugin : Slots.Common.Machines.IPlugin, Slots.Common.Navigation.INavigationBackSupport
	{
		void MinigameFinished();

		event EventHandler<MiniGameEventArgs> StartBonusGameRequest;
		event EventHandler<BuyCoinsEventArgs> BuyCoinsHandler;
		event EventHandler<ZALVETIA.Machines.VideoSlot.FreeSpinsEventArgs> FreeSpinsPopupClosed;
		event EventHandler<ZALVETIA.Machines.VideoSlot.ScatterEventArgs> ScatterPopupClosed;
		event EventHandler<EventArgs> IntroFreeSpinsPopupClosed;

		event Action<ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
		event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged;

		event Action FreeXpBigWinReceived;
		event Action SpinPressed;

		event EventHandler PaytableOpened;
		event EventHandler PaytableClosed;
	}
}
