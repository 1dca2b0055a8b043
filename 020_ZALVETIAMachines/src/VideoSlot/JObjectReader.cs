using System.IO;
using Evtero.Content;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.VideoSlot
{
	/// <summary>
	/// Reads a JSON file of a machine's package (the slot's config, icon offsets, lines) as a JSON object.
	/// </summary>
	public class JObjectReader : IContentTypeReader<JObject>
	{
		public object ReadObject(TypeReaderContext context, object instance)
		{
			return ReadType(context, instance);
		}

		public JObject ReadType(TypeReaderContext context, object instance)
		{
			return JObject.Parse(new StreamReader(context.Stream).ReadToEnd());
		}
	}
}
