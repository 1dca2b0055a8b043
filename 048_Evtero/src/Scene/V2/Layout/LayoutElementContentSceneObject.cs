/*
 * Couples a layout element scene node with one content SceneObject of type T, handing the content
 * to subclasses through SetContentInternal.
 */
using System;
using Evtero.Layouts;

namespace Evtero.Scene.V2.Layout
{
	public abstract class LayoutElementContentSceneObject<T, U> : LayoutElementSceneObject<U>, ILayoutElementContentHolder 
		where T : SceneObject
		where U : TransformLayoutElement
	{
		protected T Content;

		protected LayoutElementContentSceneObject(Game game, U layoutElement) : base(game, layoutElement)
		{
			LayoutElement.TransformModel = TransformModel;
		}

		public void SetContentAsChild(T content)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}

            // The previous content is detached before the swap so that only one content child
            // remains.
            RemoveChild(Content);
			Content = content;
			AddChild(Content);
			SetContent(Content);
        }

		public void SetContent(SceneObject sceneObject)
		{
			// A non-null argument that is not a T throws InvalidCastException.
			SetContent((T)sceneObject);
		}

		public void SetContent(T sceneObject)
		{
			Content = sceneObject;
			SetContentInternal(Content);
		}

		protected abstract void SetContentInternal(T content);
	}
}
