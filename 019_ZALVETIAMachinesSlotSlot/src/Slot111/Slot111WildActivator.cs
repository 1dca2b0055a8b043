/*
 * Wild activator that switches the footer state around wild animations. On start the footer goes
 * to busy-stop, and on expansion it returns to idle-spin. Both are skipped for the cycle animation
 * and whenever the current spin result grants free spins.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;


namespace ZALVETIA.Machines.Slot.Slot.Slot111
{
	internal class Slot111WildActivator : AdvancedWildActivator
	{
		private FooterComponent _footer;
		private ResponseWrapper _responseWrapper;

		public Slot111WildActivator(GameComponent[][] wilds, Vector2D symbolSize, SceneObject animIconHolder,
			IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, FooterComponent footer, ResponseWrapper responseWrapper)
			: base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
		{
			_footer = footer;
			_responseWrapper = responseWrapper;
		}

		protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			// A spin result with freeSpins above zero leaves the footer untouched.
			if (_responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins > 0)
				return;

			if (animationNum != CycleAnimation)
			{
				_footer.Footer.ToBusyStop();
			}
		}

		public void OnExpanded(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			if (_responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins > 0)
				return;
			if (animationNum != CycleAnimation)
			{
				_footer.Footer.ToIdleSpin();
			}
		}
	}
}
