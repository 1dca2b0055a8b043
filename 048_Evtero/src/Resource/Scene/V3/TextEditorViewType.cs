using Evtero.Resource.Package;

namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// TextEditorBindingData's text view kinds under the names the V2 scene builder of V3 data uses.
	/// </summary>
	public static class TextEditorViewType
	{
		public const uint TextView = TextEditorBindingData.TextLineView;
		public const uint MultilineView = TextEditorBindingData.TextBlockView;
	}

	/// <summary>
	/// TextEditorBindingData's cursor kinds under the names that builder uses: a node cursor is
	/// one drawn by a node of the scene.
	/// </summary>
	public static class TextEditorCursorType
	{
		public const uint DefaultCursor = TextEditorBindingData.DefaultCursor;
		public const uint NodeCursor = TextEditorBindingData.SceneCursor;
	}
}
