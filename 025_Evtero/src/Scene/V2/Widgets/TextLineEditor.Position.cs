using Evtero.Glyph;

namespace Evtero.Scene.V2.Widgets
{
	public partial class TextLineEditor
	{
		/// <summary>
		/// Moves the text cursor to the glyph under the point; without a view nothing happens.
		/// </summary>
		private void UpdateVisualPosition(Point point)
		{
			if (_textView == null)
				return;
			VisualCursor.SetVisualPosition(TextEditorGeometry.LineX(_textView.TextLineRenderer.RenderGlyphLineProvider,
				in TransformModel.WorldTransform, point, _offsetX));
		}
	}
}
