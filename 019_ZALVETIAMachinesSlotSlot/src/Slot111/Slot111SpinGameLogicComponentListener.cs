/*
 * Spin and max-lines button presses are ignored while the game logic is in the NextProcess state.
 * In any other state they go to the base handling.
 */
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;


namespace ZALVETIA.Machines.Slot.Slot.Slot111
{
	internal class Slot111SpinGameLogicComponentListener : SpinGameLogicComponentListener
	{
		public Slot111SpinGameLogicComponentListener(FooterComponent footerComponent) : base(footerComponent) { }

		public override void Handle(MaxLinesPressed message)
		{
			if (!_reelsGame.GameLogic.ActiveStateIs(ReelsStates.NextProcess))
				base.Handle(message);
		}

		public override void Handle(SpinPressed message)
		{
			if (!_reelsGame.GameLogic.ActiveStateIs(ReelsStates.NextProcess))
				base.Handle(message);
		}
	}
}
