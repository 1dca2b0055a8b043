using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Slots.Common.Lobby.Model.Payments;
using PageDto = Melretix.Payments.Models.Page.PaymentPage;

namespace ZALVETIA.Common.Model.Payment
{
    /// <summary>
    /// A payment page that the payments service sent: each option is an offer, read as the kind of
    /// currency info that the caller asks for (the option's fields with its additional data).
    /// </summary>
    public class PaymentPage : IPaymentPage
    {
        private readonly PageDto _page;

        public PaymentPage(PageDto page)
        {
            _page = page;
        }

        public string PaymentPageId => _page.pageId.ToString();

        public IList<T> GetCurrencyInfos<T>()
        {
            return (_page.options ?? new Melretix.Payments.Models.Page.Option[0]).Select(option =>
            {
                var fields = JObject.FromObject(option);
                if (option.additionalData is JObject additionalData)
                {
                    fields.Merge(additionalData);
                }
                return fields.ToObject<T>();
            }).ToList();
        }
    }
}
