/*
 * Contract for adding a key and value to a string dictionary.
 */
using System.Collections.Generic;

namespace Slots.Android.Utils
{
    public interface IParamsFiller
    {
        bool Fill(string key, object value, Dictionary<string, string> dict);
    }
}
