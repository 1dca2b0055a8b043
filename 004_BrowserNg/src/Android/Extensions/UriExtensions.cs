using Android.Net;
using Browser.Ng.Extensions;

namespace Browser.Ng.Android.Extensions
{
	static class UriExtensions
	{
		/// <summary>
		/// Null uri yields null rather than throwing, unlike a normal extension call.
		/// </summary>
		public static string RemoveQueryParams(this Uri uri)
		{
			if (uri == null)
			{
				return null;
			}

			// The string overload strips the query from the full uri text.
			return uri.ToString().RemoveQueryParams();
		}
	}
}
