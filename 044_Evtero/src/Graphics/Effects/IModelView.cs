namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Represents effect which is using matrix modelview.
	/// </summary>
	public interface IModelView
	{
		/// <summary>
		/// Stores model times view as the model-view matrix.
		/// </summary>
		void SetModelView(ref Matrix4D model, ref Matrix4D view);
	}
}
