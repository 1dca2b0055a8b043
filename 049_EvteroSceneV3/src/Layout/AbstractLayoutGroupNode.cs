/*
 * Keeps a scene container's children and a layout group's element list in step, and applies the
 * group's layout to the node. AddLayoutElementAsChild and InsertLayoutElementAsChild register the
 * child's layout element with the group before attaching the node. OnChildRemoved drops that
 * element again. Before Update and CalculateModels are passed on to the base container, a dirty
 * group is recomputed.
 */
using Evtero.Components;
using Evtero.Layouts;
using Evtero.Models;

namespace Evtero.Scene.V3.Layout
{
	public abstract class AbstractLayoutGroupNode : ContainerNode, ILayoutElementHolder
	{
		public readonly AbstractLayoutGroup AbstractLayoutGroup;

		public ILayoutElement LayoutElementInterface
		{
			get
			{
				return AbstractLayoutGroup;
			}
		}

		protected AbstractLayoutGroupNode(Game game, AbstractLayoutGroup abstractLayoutGroup, int capacity = 0)
			: base(game, capacity)
		{
			AbstractLayoutGroup = abstractLayoutGroup;
		}

		protected override void OnChildRemoved(AbstractNode node, ComponentRemoveMode mode)
		{
			if (node is ILayoutElementHolder layoutElementHolder)
			{
				// A negative index means the child's element is not in the group, for example for
				// a child added with plain AddChild, so the group is left unchanged.
				int index = AbstractLayoutGroup.IndexOf(layoutElementHolder.LayoutElementInterface);
				if (index >= 0)
				{
					AbstractLayoutGroup.RemoveElementAt(index);
				}
			}
			base.OnChildRemoved(node, mode);
		}

		public void AddLayoutElementAsChild<T>(T element) where T : AbstractNode, ILayoutElementHolder
		{
			AbstractLayoutGroup.AddElement(element.LayoutElementInterface);
			AddChild(element);
		}

		public void InsertLayoutElementAsChild<T>(int index, T element) where T : AbstractNode, ILayoutElementHolder
		{
			AbstractLayoutGroup.InsertElement(index, element.LayoutElementInterface);
			AddChild(element);
		}

		public void UpdateLayout()
		{
			// Element info is refreshed first so that the group works from current element data;
			// the node's BoundingRect is then handed to the group by reference.
			AbstractLayoutGroup.UpdateElementInfo();
			AbstractLayoutGroup.SetElementRect(ref BoundingRect);
		}

		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			if (AbstractLayoutGroup.Dirty)
			{
				UpdateLayout();
				AbstractLayoutGroup.Dirty = true;
			}
			base.Update(time, transformModel, customModels);
		}

		public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
		{
			if (AbstractLayoutGroup.Dirty)
			{
				UpdateLayout();
				AbstractLayoutGroup.Dirty = true;
			}
			base.CalculateModels(transformModel, customModels);
		}
	}
}
