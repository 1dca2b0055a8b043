// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Telrania.Purchases.Amazon.Models
{
    public class UserDataResponse
    {
        public string RequestId { get; set; }

        public string RequestStatus { get; set; }

        public UserData UserData { get; set; }

        /// <summary>
        /// Joins all three properties on one line; string.Format prints null values as empty text
        /// and otherwise calls UserData's ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RequestId: {0}, RequestStatus: {1}, UserData: {2}", RequestId, RequestStatus, UserData);
        }
    }
}
