/*
 * Sizes a sprite renderer through layout. The preferred size is the current frame's width and
 * height from the renderer's frame sheet, or empty when no sheet is set. The assigned size is
 * truncated into the renderer's BoundingRect width and height, and its X and Y are kept. Both
 * overrides dereference SpriteRendererSceneObject, so SetContentInternal must run before layout.
 */
using Evtero.Layouts;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	public class SpriteLayoutElement : TransformLayoutElement
	{
		public SpriteRendererSceneObject SpriteRendererSceneObject;

		protected override void GetPrefferedSize(out SizeF sizeF)
		{
			var spriteRenderer = SpriteRendererSceneObject.SpriteRenderer;
			var spriteFrameSheet = spriteRenderer.SpriteFrameSheet;
			if (spriteFrameSheet != null)
			{
				// The renderer's Frame value indexes FrameArray directly.
				var frame = spriteFrameSheet.FrameArray[spriteRenderer.Frame];
				sizeF.Width = frame.Width;
				sizeF.Height = frame.Height;
			}
			else
			{
				sizeF = SizeF.Empty;
			}
		}

		protected override void OnElementRectChanged()
		{
			base.OnElementRectChanged();
			SpriteRendererSceneObject.BoundingRect.Width = (int)Size.Width;
			SpriteRendererSceneObject.BoundingRect.Height = (int)Size.Height;
		}
	}

	/// <summary>
	/// Partial class of <see cref="SpriteLayoutElementSceneObject"/>.
	/// </summary>
	public class SpriteLayoutElementSceneObject : LayoutElementContentSceneObject<SpriteRendererSceneObject, SpriteLayoutElement>
	{
		public SpriteLayoutElementSceneObject(Game game)
			: base(game, new SpriteLayoutElement())
		{

		}

		protected override void SetContentInternal(SpriteRendererSceneObject content)
		{
			LayoutElement.SpriteRendererSceneObject = content;
		}

	}
}
