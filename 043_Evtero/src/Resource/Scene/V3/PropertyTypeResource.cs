/*
 * Named property with a Type code; the constants list the codes from Bool, 0, to ObjectArray, 14.
 */
namespace Evtero.Resource.Scene.V3
{
    public struct PropertyTypeResource
    {
        public const int Bool = 0;
        public const int Int = 1;
        public const int Float = 2;
        public const int Vector2D = 3;
        public const int Size = 4;
        public const int Rectangle = 5;
        public const int Color = 6;
        public const int String = 7;
        public const int ColorF = 12;
        public const int Vector3D = 13;
        public const int ObjectArray = 14;
        /// <summary>
        /// PropertyTypesCount is 15, one past ObjectArray, while the codes 8 to 11 have no name.
        /// </summary>
        public const int PropertyTypesCount = 15;
        public string Name;
        public int Type;
    }
}
