namespace Telrania.Firebase.Analytics.Android;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
