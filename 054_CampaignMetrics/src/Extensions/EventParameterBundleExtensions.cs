/*
 * Maps an untyped custom parameter onto the typed AddParameter overload that matches its runtime
 * type, so LogCustomEventAsync can accept a Dictionary<string, object>.
 */
using System;
using System.Collections.Generic;
using Telrania.Firebase.Analytics;

namespace CampaignMetrics.Extensions
{
    internal static class EventParameterBundleExtensions
    {
        public static void AddCustomParameter(this EventParameterBundle parameterBundle, KeyValuePair<string, object> parameter)
        {
            switch (parameter.Value)
            {
                case null:
                    // The cast picks the string overload for a null value, which has no runtime
                    // type to match.
                    parameterBundle.AddParameter(parameter.Key, (string)null);
                    break;
                case string stringValue:
                    parameterBundle.AddParameter(parameter.Key, stringValue);
                    break;
                case float floatValue:
                    parameterBundle.AddParameter(parameter.Key, floatValue);
                    break;
                case double doubleValue:
                    parameterBundle.AddParameter(parameter.Key, doubleValue);
                    break;
                case int intValue:
                    parameterBundle.AddParameter(parameter.Key, intValue);
                    break;
                case long longValue:
                    parameterBundle.AddParameter(parameter.Key, longValue);
                    break;
                // Type patterns on a boxed value match only its exact type, so a boxed short,
                // decimal or bool lands here rather than widening to int or double; for example, a
                // value of (short)5 throws.
                default:
                    throw new ArgumentException($"Invalid parameter type. Parameter name:{parameter.Key}, type:{parameter.Value.GetType().Name}. Supported primitive types: string, float, double, int, long");
            }
        }
    }
}
