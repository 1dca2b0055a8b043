/*
 * Exposes the generated Android resource designer class under this project's namespace.
 */
using _Microsoft.Android.Resource.Designer;

namespace Slots.Android.Common
{
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
	}
}
