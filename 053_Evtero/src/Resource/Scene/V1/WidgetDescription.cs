/*
 * Base of the widget descriptions, adding a style name under the key style.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class WidgetDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "style")]
        public string Style;
    }
}
