using System.CodeDom.Compiler;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace InAppPurchases.GooglePlay
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
		
	}
}
