/*
 * Button and checkbox descriptions share the down state, sprite name, font name and text fields
 * through their abstract base. The two concrete classes add nothing and differ only by type.
 */
using Evtero.Json.Legacy;
using Evtero.Threading;

namespace Evtero.Resource.Scene.V1
{
	public abstract class AbstractButtonSceneObjectDescription : WidgetDescription
	{
		[JSONValue(Name = "down")]
		public bool Down;
		[JSONValue(Name = "sprite")]
		public string SpriteName;
		[JSONValue(Name = "font")]
		public string FontName;
		[JSONValue(Name = "text")]
		public string Text;
	}

	public class ButtonSceneObjectDescription : AbstractButtonSceneObjectDescription
	{

	}

	public class CheckboxSceneObjectDescription : AbstractButtonSceneObjectDescription
	{

	}
}
