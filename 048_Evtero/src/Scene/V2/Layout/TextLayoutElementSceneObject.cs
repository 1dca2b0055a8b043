/*
 * Sizes a single-line text renderer through layout. The preferred size is the line renderer's
 * TextBounds, and the assigned size is truncated into the renderer's BoundingRect width and
 * height, keeping its position. Content must be set first because both overrides dereference it.
 */
using Evtero.Layouts;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	public class TextLayoutElement : TransformLayoutElement
	{
		public TextRendererSceneObject TextRendererSceneObject;

		protected override void GetPrefferedSize(out SizeF sizeF)
		{
			sizeF = TextRendererSceneObject.TextLineRenderer.TextBounds;
		}

		protected override void OnElementRectChanged()
		{
			base.OnElementRectChanged();
			TextRendererSceneObject.BoundingRect.Width = (int)Size.Width;
			TextRendererSceneObject.BoundingRect.Height = (int)Size.Height;
		}
	}

	/// <summary>
	/// Partial class of <see cref="TextLayoutElementSceneObject"/>.
	/// </summary>
	public class TextLayoutElementSceneObject : LayoutElementContentSceneObject<TextRendererSceneObject, TextLayoutElement>
	{
		public TextLayoutElementSceneObject(Game game)
			: base(game, new TextLayoutElement())
		{

		}

		protected override void SetContentInternal(TextRendererSceneObject content)
		{
			LayoutElement.TextRendererSceneObject = content;
		}

	}
}
