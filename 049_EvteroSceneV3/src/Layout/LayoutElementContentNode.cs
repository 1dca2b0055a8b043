/*
 * A layout element node that holds one content node of type T as a child and passes it to
 * subclasses through SetContentInternal. The layout element is given this node's TransformModel,
 * so an element that writes its transform, as BoundsLayoutElement does, moves this node.
 */
using System;
using Evtero.Components;
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
	public abstract class LayoutElementContentNode<T, U> : LayoutElementNode<U>, ILayoutElementContentHolder where T : AbstractNode where U : TransformLayoutElement
	{
		protected T Content;

		protected LayoutElementContentNode(Game game, U layoutElement, int capacity = 0)
			: base(game, layoutElement, capacity)
		{
			base.LayoutElement.TransformModel = base.TransformModel;
		}

		public void SetContentAsChild(T content)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}
			// The previous content is removed in Destroy mode before the new node is attached and
			// forwarded.
			RemoveChild(Content, ComponentRemoveMode.Destroy);
			Content = content;
			AddChild(Content);
			SetContent(Content);
		}

		public T RemoveContentAsChild()
		{
			T content = Content;
			RemoveChild(Content, ComponentRemoveMode.Destroy);
			Content = null;
			SetContent(Content);
			return content;
		}

		public void SetContent(AbstractNode node)
		{
			// The cast throws InvalidCastException for a node that is not a T; null passes through
			// unchanged.
			SetContent((T)node);
		}

		public void SetContent(T node)
		{
			Content = node;
			SetContentInternal(Content);
		}

		protected abstract void SetContentInternal(T content);
	}
}
