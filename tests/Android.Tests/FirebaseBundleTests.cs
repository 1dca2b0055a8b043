/*
 * Checks that ToFirebaseBundle copies each parameter of an EventParameterBundle into an Android
 * Bundle under its name, readable with the getter of its own type: int, long, float, double or
 * string.
 */
using Telrania.Firebase.Analytics;
using Telrania.Firebase.Analytics.Sample.Android.Extensions;

namespace Android.Tests
{
    public class FirebaseBundleTests
    {
        [Fact]
        public void EventParametersAreCopiedIntoABundleUnderTheirTypes()
        {
            var parameters = new EventParameterBundle();
            parameters.AddParameter("level", 12);
            // 5000000000 is above int.MaxValue (2147483647), so it only comes back intact if it is
            // stored as a long.
            parameters.AddParameter("coins", 5000000000L);
            parameters.AddParameter("ratio", 0.5f);
            parameters.AddParameter("price", 1.99);
            parameters.AddParameter("screen", "lobby");

            var bundle = parameters.ToFirebaseBundle();

            // A size of 5 shows that each AddParameter became exactly one bundle entry.
            Assert.Equal(5, bundle.Size());
            Assert.Equal(12, bundle.GetInt("level"));
            Assert.Equal(5000000000L, bundle.GetLong("coins"));
            Assert.Equal(0.5f, bundle.GetFloat("ratio"));
            Assert.Equal(1.99, bundle.GetDouble("price"));
            Assert.Equal("lobby", bundle.GetString("screen"));
        }
    }
}
