// Stand-in for the resource designer assembly that the Android build generates from an app's
// resources; the library parts' Resource classes derive from it.
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }
}
