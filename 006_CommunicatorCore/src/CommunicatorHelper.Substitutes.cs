using System;

namespace Communicator.Core
{
    public static partial class CommunicatorHelper
    {
        /// <summary>
        /// An engine value of a type in the substitute map becomes its substitute; any other value
        /// is returned as it is.
        /// </summary>
        public static object ConvertFromEvteroType(object value)
        {
            if (value != null && _evteroToSubstituteTypes.TryGetValue(value.GetType(), out var substituteType))
                return Activator.CreateInstance(substituteType, value);

            return value;
        }

        /// <summary>
        /// The reverse of ConvertFromEvteroType: a substitute becomes the engine value it stands for.
        /// </summary>
        public static object ConvertToEvteroType(object value)
        {
            switch (value)
            {
                case Vector2DSubstitute vector: return vector.ToEvtero();
                case ColorSubstitute color: return color.ToEvtero();
                case ColorFSubstitute colorF: return colorF.ToEvtero();
                case SizeSubstitute size: return size.ToEvtero();
                case RectangleSubstitute rectangle: return rectangle.ToEvtero();
                default: return value;
            }
        }
    }
}
