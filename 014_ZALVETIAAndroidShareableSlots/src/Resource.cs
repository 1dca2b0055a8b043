/*
 * Declares an empty partial Resource class, with missing-documentation warnings suppressed around
 * it.
 */
#pragma warning disable 1591

namespace ZALVETIA.Android.ShareableSlots {
	public partial class Resource {
		public Resource ()
		{
		}
	}
}
#pragma warning restore 1591
