/*
 * Holds the node ids, state names and icon id constants shared by the musketeer code, plus lookups
 * over the musketeer holder and the reel view. GetMusketeer reads the container node of the
 * holder's first child, and GetMusketeerAnim turns one of that node's states into an interval
 * action. GetWildList collects every reel position whose icon id falls inside a range.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Utils;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
	public class IconInfo
	{
		public int ReelIndex;
		public int LineIndex;
		public int Id;
	}

	public static class MusketeerHelper
	{
		public static readonly string MUSKETEER_HOLDER_NAME = "musketeer_holder";
		public static readonly string CURTAIN_HOLDER_NAME = "blind_holder";
		public static readonly string ANIM_STATE_NAME = "anim";
		public static readonly string ANIM1_STATE_NAME = "anim_1";
		public static readonly string CURTAIN_DOWN_STATE_NAME = "blind_down";
		public static readonly string CURTAIN_UP_STATE_NAME = "blind_up";
		public static readonly string SHOW_STATE_NAME = "show";
		public const string EMPTY_STATE_NAME = "";
		public static readonly string DEFAULT_STATE_NAME = "default";
		public static readonly string SPEAK_STATE_NAME = "speak";
		public static readonly string CONTAINER_NAME = "conteiner";
		public static readonly string SPEAK_SOUND_NAME = "speak_sound";

		public const int SUBSTITUTE_ICON_ID = 20;
		public const int STICKY_ICON_ID = 13;
		public const int CURTAIN_ICON_ID = 14;
		public const int REGULAR_ICON_START_ID = 8;
		public const int REGULAR_ICON_END_ID = 12;
		public const int SHOT_PERIOD = 3;

		/// <summary>
		/// Only the holder's first child is inspected; a holder with no children, or with a null
		/// first child, yields null.
		/// </summary>
		public static ControlNode GetMusketeer(AbstractNode holder)
		{
			if (holder == null || holder.Children.Count == 0)
				return null;

			var sceneObject = holder.Children[0];
			if (sceneObject == null)
				return null;

			var musketeer = sceneObject.FindById<ControlNode>(CONTAINER_NAME);
			return musketeer;
		}

		/// <summary>
		/// Always returns an action: the named state's enter action, or an empty interval action
		/// when the container, its state machine or the state is missing, so callers can sequence
		/// the result without null checks.
		/// </summary>
		public static AbstractIntervalAction GetMusketeerAnim(AbstractNode holder, string stateName)
		{
			var res = new EmptyIntervalAction();
			var musketeer = GetMusketeer(holder);
			if (musketeer == null || musketeer.StateMachine == null)
				return res;

			var anim = musketeer.StateMachine.FindStateById<AbstractState>(stateName);
			if (anim != null)
				return anim.EnterAction;

			return res;
		}

		/// <summary>
		/// Both bounds are inclusive. ReelIndex takes the inner list index and LineIndex the outer
		/// one; for example, viewReels [[3, 9]] with range 8 to 12 yields one entry with ReelIndex
		/// 1, LineIndex 0 and Id 9.
		/// </summary>
		public static List<IconInfo> GetWildList(List<List<int>> viewReels, int minID, int maxID)
		{
			var res = new List<IconInfo>();
			for (var i = 0; i < viewReels.Count; i++)
			{
				for (var j = 0; j < viewReels[i].Count; j++)
				{
					var id = viewReels[i][j];
					if (id >= minID && id <= maxID)
					{
						res.Add(new IconInfo()
						{
							ReelIndex = j,
							LineIndex = i,
							Id = id
						});
					}
				}
			}

			return res;
		}
	}
}
