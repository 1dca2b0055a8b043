/*
 * Disposable promotion wheel layout. InitializeAsync takes an offer and a canvas container, and
 * HandleSuccessfulPurchaseAsync takes a PaymentInfo. Both return tasks and take no cancellation
 * token.
 */
using ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Model;
using Evtero.Scene.V3;
using Slots.Common.PaymentsV2;
using System.Threading.Tasks;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2.Templates
{
    public interface IPromotionWheelLayoutController : IDisposable
    {
        Task InitializeAsync(IPersonalOffer offer, ContainerNode canvas);
        Task HandleSuccessfulPurchaseAsync(PaymentInfo paymentInfo);
    }
}
