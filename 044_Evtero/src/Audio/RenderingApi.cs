/*
 * Lists audio rendering backends; Null, being first, is the enum's default value.
 */
namespace Evtero.Audio
{
	public enum RenderingApi
	{
		Null,
		OpenAl,
		OpenSl,
		XAudio
	}
}
