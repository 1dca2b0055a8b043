/*
 * Makes the generated Android resource designer class available under this namespace by inheriting
 * from it.
 */
namespace ZALVETIA.Android.Common
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource { }
}
