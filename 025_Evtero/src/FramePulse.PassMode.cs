/*
 * Two-value enum that chooses between a single pass and repeated passes.
 */
namespace Evtero
{
	public enum PassMode
	{
		Once,
		Repeat
	}
}
