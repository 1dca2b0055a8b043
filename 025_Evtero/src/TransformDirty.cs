using Evtero.Models;

namespace Evtero
{
	/// <summary>
	/// The TransformModel dirty bits by what they make recalculated: World re-places the object
	/// (TransformModel.DirtyFlags.General), Local rebuilds its matrix.
	/// </summary>
	public static class TransformDirty
	{
		public const byte World = TransformModel.DirtyFlags.General;
		public const byte Local = TransformModel.DirtyFlags.Transform;
	}
}
