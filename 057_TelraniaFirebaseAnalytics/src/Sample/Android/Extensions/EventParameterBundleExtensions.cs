/*
 * Converts an EventParameterBundle into an Android Bundle for Firebase Analytics by copying each
 * key and value through the typed Put method that matches the value's runtime type.
 */
using System;
using Android.OS;
using Firebase.Analytics;

namespace Telrania.Firebase.Analytics.Sample.Android.Extensions;

public static class EventParameterBundleExtensions
{
    public static Bundle ToFirebaseBundle(this EventParameterBundle bundle)
    {
        var firebaseBundle = new Bundle();

        foreach (var (key, value) in bundle.Parameters)
        {
            switch (value)
            {
                // Type patterns on a boxed value match only its exact type, so a boxed int reaches
                // only the int case, whatever the order of the numeric cases.
                case string stringValue:
                    firebaseBundle.PutString(key, stringValue);
                    break;
                case double doubleValue:
                    firebaseBundle.PutDouble(key, doubleValue);
                    break;
                case float floatValue:
                    firebaseBundle.PutFloat(key, floatValue);
                    break;
                case long longValue:
                    firebaseBundle.PutLong(key, longValue);
                    break;
                case int intValue:
                    firebaseBundle.PutInt(key, intValue);
                    break;
                // A null value is kept as a null string entry, so its key is still sent.
                case null:
                    firebaseBundle.PutString(key, null);
                    break;
                // Any other type, such as bool or decimal, throws, and the partly filled bundle is
                // discarded.
                default:
                    throw new ArgumentException("Unknown parameter type!");
            }
        }

        return firebaseBundle;
    }
}
