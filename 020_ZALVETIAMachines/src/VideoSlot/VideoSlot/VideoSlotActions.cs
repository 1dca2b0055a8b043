/*
 * Three interval actions that hold their place in an action sequence until outside code calls
 * Finish. Begin hands the action to the start callback given at construction, unless Finish was
 * already called. Update returns the done flag on every tick, and only Finish sets it. The scatter
 * action also carries a win line and an animated icon, and forwards visibility changes to
 * whichever of them is present.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Scene.V2;
using Slots.Common;
using Evtero.Tools;

using Evtero.Graphics.States;
using Evtero.Scene.V1;
using Evtero.Resource.Scene.V1;
using Evtero.Components;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot {
	internal class ScattterAction : Evtero.Actions.Interval.AbstractIntervalAction , IScattterAction {


		private bool m_done;

		/// <summary>
		/// Either part may be null, and each part that is present receives the same flag.
		/// </summary>
		public void SetIconsVisible(bool visible)
		{
			if (m_line != null) 
			{
				m_line.SetIconsVisible(visible);
			}
			if (m_icon != null) 
			{
				m_icon.SetAnimatedIconsVisible(visible);
			}
		}

		public void SetIconVisible(int x, int y,bool visible)
		{
			if (m_line != null)
			{
				m_line.SetIconVisible(x, y, visible);
			}
			if (m_icon != null)
			{
				m_icon.SetAnimatedIconVisible(x, y, visible);
			}
		}

		public WinLine Line
		{
			get
			{
				return m_line;
			}
		}

		public AnimatedIcon Icon
		{
			get
			{
				return m_icon;
			}
		}


		private readonly WinLine m_line;
		private readonly AnimatedIcon m_icon;
		/// <summary>
		/// Invoking it calls the delegate passed to the constructor, with this action as the
		/// argument.
		/// </summary>
		private event Action<IScattterAction> m_start;

		public ScattterAction (Action<IScattterAction> start, WinLine line, AnimatedIcon icon)
		{
			m_start = start;
			m_line = line;
			m_icon = icon;
		}

		public void Finish () {
			m_done = true;
		}

		public override void Begin () {
			base.Begin ();

			// If Finish was called before Begin, the start callback never runs.
			if (!m_done)  {
				m_start (this);
			}
		}

		/// <summary>
		/// Elapsed time is ignored, so completion depends only on Finish.
		/// </summary>
		protected override bool Update (float elapsedtime, float lastupdatetime) {
			return m_done;
		}
	}

	internal class BonusAction : Evtero.Actions.Interval.AbstractIntervalAction , IBonusAction {


		private bool m_done;

		private event Action<IBonusAction> m_start;

		public BonusAction (Action<IBonusAction> start) {
			m_start = start;
		}

		public void Finish () {
			m_done = true;
		}

		public override void Begin () {
			base.Begin ();

			// As in the scatter action, finishing early skips the callback.
			if (!m_done)  {
				m_start (this);
			}
		}

		protected override bool Update (float elapsedtime, float lastupdatetime) {
			return m_done;
		}
	}

	internal class BeforeLinesAnimationAction : Evtero.Actions.Interval.AbstractIntervalAction , IBeforeLinesAnimationAction {


		private bool m_done;

		private event Action<IBeforeLinesAnimationAction> m_start;

		public BeforeLinesAnimationAction (Action<IBeforeLinesAnimationAction> start) {
			m_start = start;
		}

		public void Finish () {
			m_done = true;
		}

		public override void Begin () {
			base.Begin ();

			if (!m_done) {
				m_start (this);
			}
		}

		/// <summary>
		/// Returns the flag that only Finish sets, so no amount of elapsed time completes this
		/// action.
		/// </summary>
		protected override bool Update (float elapsedtime, float lastupdatetime) {
			return m_done;
		}


	}
}
