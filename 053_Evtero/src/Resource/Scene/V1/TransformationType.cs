/*
 * Whether a transformation is Relative or Absolute; Relative is first and so is the default.
 */
namespace Evtero.Resource.Scene.V1
{
	public enum TransformationType
	{
        Relative,
		Absolute
	}
}
