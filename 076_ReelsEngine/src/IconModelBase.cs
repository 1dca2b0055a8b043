using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ReelsEngine
{
	/// <summary>
	/// Shared helpers of the icon models: an icon taken from the icons scene is wrapped in a node
	/// of its own, so the reels can place it per draw, and its named animations are gathered into
	/// one action on the wrapper.
	/// </summary>
	public abstract class IconModelBase
	{
		/// <summary>
		/// Puts the icon under a reference node of the same scene version, typed as the icon; the
		/// wrapper takes the icon's id.
		/// </summary>
		protected virtual T WrapIcon<T>(T icon) where T : GameComponent
		{
			GameComponent wrapper;
			if (icon is SceneObject)
				wrapper = new ReferenceModelSceneObject(icon.Game);
			else
				wrapper = new ReferenceNode(icon.Game);
			wrapper.Id = icon.Id;
			wrapper.AddChild(icon);
			return (T)wrapper;
		}

		/// <summary>
		/// Gathers every action named animName in the icon's tree into one parallel action stored
		/// on the icon under that name, with its looped copy under "repeated" (kept where one stands
		/// already: the first name's), which the line actions start on a winning icon; and its
		/// default (unnamed) ones likewise. The index of the icon is there for overrides.
		/// </summary>
		protected virtual void CollectActions(GameComponent icon, string animName, int index = -1)
		{
			var action = icon.CollectParallelAction(animName);
			icon.RemoveAction(animName);
			icon.AddAction(animName, action);
			if (!icon.GetActions().ContainsKey("repeated"))
				icon.AddAction("repeated", new RepeatInterval(action, 0));
			// The icon's default (unnamed) animation stands on the wrapper too (kept where it stands already): the machines
			// read its length and play it.
			icon.AddAction(string.Empty, icon.CollectParallelAction(string.Empty));
		}
	}
}
