/*
 * Enum of three compress-stretch modes: normal, keep aspect and keep area.
 */
namespace Evtero.Utils
{
	public enum CompressStretchMode
	{
		Normal,
		KeepAspect,
		KeepArea
	}
}
