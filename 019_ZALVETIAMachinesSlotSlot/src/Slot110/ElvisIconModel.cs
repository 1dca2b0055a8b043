/*
 * Icon model that registers each icon animation twice: once under its own name, and once as a
 * "repeated" RepeatInterval built from the same action. For icon indices 8 to 12, the action's
 * duration is tripled.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;


namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
	internal class ElvisIconModel : RightIconModel
	{
		/// <summary>
		/// Enumerable.Range(8, 5) yields 8, 9, 10, 11, 12.
		/// </summary>
		private readonly int[] _tripleTimePlayedIcons = Enumerable.Range(8, 5).ToArray();

		public ElvisIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, params string[] animationNames)
			: base(iconsScene, soundsScene, nameConvention, animationNames)
		{
		}

		protected override void CollectActions(GameComponent icon, string animName, int index)
		{
			// The collected parallel action replaces any action already stored under this name.
			var action = icon.CollectParallelAction(animName);
			icon.RemoveAction(animName);
			icon.AddAction(animName, action);
			
			if (_tripleTimePlayedIcons.Contains(index))
			{
				// The duration is changed on the same action object that was stored and is wrapped
				// below.
				action.DurationInMilliseconds *= 3;
			}

			icon.AddAction("repeated", new RepeatInterval(action, 0));
		}
	}
}
