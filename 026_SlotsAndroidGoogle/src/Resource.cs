/*
 * Makes the generated Android resource designer IDs available under this project's namespace.
 */
namespace Slots.Android.Google
{
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
	}
}
