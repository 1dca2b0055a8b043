/*
 * Bridges scene-graph children and an AbstractLayoutGroup. Layout-holder children added through
 * the helper methods are registered in the group, and they are dropped from it when removed as
 * children. While the group is flagged Dirty, each Update lays the group out into this node's
 * BoundingRect.
 */
using Evtero.Components;
using Evtero.Layouts;
using Evtero.Models;

namespace Evtero.Scene.V2.Layout
{
	public abstract class AbstractLayoutGroupSceneObject : SceneObject, ILayoutElementHolder
	{
		public readonly AbstractLayoutGroup AbstractLayoutGroup;

		protected AbstractLayoutGroupSceneObject(Evtero.Game game, AbstractLayoutGroup abstractLayoutGroup)
			: base(game)
		{
			AbstractLayoutGroup = abstractLayoutGroup;
		}

		/// <summary>
		/// Only children that implement ILayoutElementHolder and are still found in the group are
		/// removed from it; every other child goes straight to the base handler.
		/// </summary>
		protected override void OnChildRemoved(SceneObject node, ComponentRemoveMode mode)
		{
			ILayoutElementHolder holder = node as ILayoutElementHolder;
			if (holder != null)
			{
				int index = AbstractLayoutGroup.IndexOf(holder.LayoutElementInterface);
				if (index >= 0)
				{
					AbstractLayoutGroup.RemoveElementAt(index);
				}
			}

			base.OnChildRemoved(node, mode);
		}

		public void AddLayoutElementAsChild<T>(T element) where T : SceneObject, ILayoutElementHolder
		{
			AbstractLayoutGroup.AddElement(element.LayoutElementInterface);
			AddChild(element);
		}

		public void InsertLayoutElementAsChild<T>(int index, T element) where T : SceneObject, ILayoutElementHolder
		{
			AbstractLayoutGroup.InsertElement(index, element.LayoutElementInterface);
			AddChild(element);
		}

		/// <summary>
		/// Element info is refreshed first so SetElementRect works from current values; the result
		/// is written through ref into BoundingRect.
		/// </summary>
		public void UpdateLayout()
		{
			AbstractLayoutGroup.UpdateElementInfo();
			AbstractLayoutGroup.SetElementRect(ref BoundingRect);
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			if (AbstractLayoutGroup.Dirty)
			{
				UpdateLayout();
                AbstractLayoutGroup.Dirty = true;
			}
			base.Update(time, transformModel, colorModel, customModels);
		}

		public ILayoutElement LayoutElementInterface
		{
			get { return AbstractLayoutGroup; }
		}
	}
}
