using System.Collections.Generic;
using System.Linq;
using InAppPurchases;
using Newtonsoft.Json;
using Slots.Common.DeviceInfo;

namespace Slots.Common.PaymentsV2.NPS
{
    /// <summary>
    /// Keeps the payment service's unfinished payments on the device, as JSON under one key of the
    /// device's key-value storage, so that a later start recovers them; a payment is known by its id.
    /// </summary>
    public class PaymentStorage<TPurchase, TExtra> : IPaymentStorage<TPurchase, TExtra>
        where TPurchase : Purchase
        where TExtra : class, new()
    {
        // The store's purchases are made inside their libraries (their constructors are not public).
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };

        private readonly IKeyValueStorage _storage;
        private readonly string _key;

        public PaymentStorage(IKeyValueStorage storage)
        {
            _storage = storage;
            _key = "payments_" + typeof(TPurchase).Name;
        }

        public void Add(Payment<TPurchase, TExtra> payment)
        {
            var payments = Read();
            payments.RemoveAll(p => p.PaymentId == payment.PaymentId);
            payments.Add(payment);
            Write(payments);
        }

        public void Update(Payment<TPurchase, TExtra> payment)
        {
            Add(payment);
        }

        public void Remove(Payment<TPurchase, TExtra> payment)
        {
            var payments = Read();
            payments.RemoveAll(p => p.PaymentId == payment.PaymentId);
            Write(payments);
        }

        public Payment<TPurchase, TExtra>[] GetAll()
        {
            return Read().ToArray();
        }

        private List<Payment<TPurchase, TExtra>> Read()
        {
            var json = _storage.Get<string>(_key, null);
            return string.IsNullOrEmpty(json)
                ? new List<Payment<TPurchase, TExtra>>()
                : JsonConvert.DeserializeObject<List<Payment<TPurchase, TExtra>>>(json, Settings);
        }

        private void Write(List<Payment<TPurchase, TExtra>> payments)
        {
            _storage.Put(_key, JsonConvert.SerializeObject(payments, Settings));
        }
    }
}
