/*
 * Gives the V3 action builder its own names for PropertyTypeResource's value type ids, each
 * constant holding that class's value for the same type.
 */
namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// PropertyTypeResource's value type ids under the names the V3 action builder uses.
	/// </summary>
	public static class PropertyTypeResources
	{
		public const int BOOL = PropertyTypeResource.Bool;
		public const int INT = PropertyTypeResource.Int;
		public const int FLOAT = PropertyTypeResource.Float;
		public const int VECTOR2D = PropertyTypeResource.Vector2D;
		public const int SIZE = PropertyTypeResource.Size;
		public const int RECTANGLE = PropertyTypeResource.Rectangle;
		public const int COLOR = PropertyTypeResource.Color;
		public const int STRING = PropertyTypeResource.String;
		/// <summary>
		/// COLORF and VECTOR3D come after STRING, but each id comes from PropertyTypeResource, so
		/// their order here sets no value.
		/// </summary>
		public const int COLORF = PropertyTypeResource.ColorF;
		public const int VECTOR3D = PropertyTypeResource.Vector3D;
		public const int COUNT = PropertyTypeResource.PropertyTypesCount;
	}
}
