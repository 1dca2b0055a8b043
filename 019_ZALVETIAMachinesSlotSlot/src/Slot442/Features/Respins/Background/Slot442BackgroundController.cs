/*
 * Chooses the slot background from game-mode conditions and posts it as a state-machine event to
 * the "slot_ctrl" node, which is looked up lazily on first use.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background
{
	using global::ReelsEngine.V2ToV3Migration;
	using System;
	using ZALVETIA.Machines.Core.Conditions;
	using ZALVETIA.Machines.Slot.Scene;
	using Evtero;
	using Evtero.Ext;
	using Evtero.Scene.V3;

	public class Slot442BackgroundController
	{
		private readonly Lazy<ControlNode> _background;
		private readonly ICondition _isReSpins;
		private readonly ICondition _isReSpinsStart;
		private readonly ICondition _isReSpinsEnd;
		private readonly ICondition _isFreeSpins;

		/// <summary>
		/// Initializes a new instance of the <see cref="Slot442BackgroundController"/> class.
		/// </summary>
		public Slot442BackgroundController(ISlotSceneProvider sceneProvider, IConditionProvider conditionProvider)
		{
			_background = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>("slot_ctrl"));
			_isReSpins = conditionProvider.GetCondition<ICondition>("IsReSpins");
			_isReSpinsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
			_isReSpinsEnd = conditionProvider.GetCondition<ICondition>("IsReSpinsEnd");
			_isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
		}

		/// <summary>
		/// Changes the background.
		/// </summary>
		public void ChangeBackground()
		{
			// Because && binds tighter than ||, respin start alone picks "rs"; otherwise respins
			// must be active and not ending. Respins take priority over free spins, and "bg" is
			// the fallback. For example, IsReSpins, IsReSpinsEnd and IsFreeSpins all true gives
			// "fs".
			if (_isReSpinsStart.IsSatisfied() || _isReSpins.IsSatisfied() && !_isReSpinsEnd.IsSatisfied())
			{
				ShowBackground("rs");
			}
			else
			{
				if (_isFreeSpins.IsSatisfied())
				{
					ShowBackground("fs");
				}
				else
				{
					ShowBackground("bg");
				}
			}
		}

		/// <summary>
		/// Shows the background.
		/// </summary>
		/// <param name="state">The state.</param>
		public void ShowBackground(string state)
		{
			// Public, so callers can post any state name directly without the condition checks in
			// ChangeBackground.
			_background.Value.PostStateMachineEvent(state);
		}
	}
}
