/*
 * Categories for classifying legacy JSON values; Unknown is first and so is the default.
 */
namespace Evtero.Json.Legacy
{
	public enum JSONType
	{
		Unknown,
		Primitive,
		Array,
		Object,
		Enum,
	}
}
