using System;

#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Store's activity response DTO.
    /// </summary>
    public class BatchPaymentPage
    {
        ///<summary>
        ///Page identifier (A.K.A. Store Activity ID)
        ///</summary>
        public int pageId;

        ///<summary>
        ///All product information in page
        ///</summary>
        public PageOption[] options = null!;

        ///<summary>
        ///Store Activity type id (A.K.A. Custom Event)
        ///</summary>
        public int pageTypeId;

        ///<summary>
        ///Payment method id
        ///</summary>
        public int paymentMethodId;

        ///<summary>
        ///Any additional information for your application
        ///</summary>
        public object? additionalData;

        ///<summary>
        ///Timestamp of start of activity
        ///</summary>
        public long startDate;

        ///<summary>
        ///Timestamp of end of activity in which card will be deleted from list
        ///</summary>
        public long endDate;

        /// <summary>
        /// see <see cref="startDate"/>
        /// </summary>
        public DateTimeOffset StartDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(startDate);

        /// <summary>
        /// see <see cref="endDate"/>
        /// </summary>
        public DateTimeOffset EndtDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(endDate);
    }
}
