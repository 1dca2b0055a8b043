using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    /// <summary>
    /// Keeps the benefits an offer gives, one of each type, and tells each type's listeners when
    /// one is added.
    /// </summary>
    public interface IBenefitsProvider
    {
        void AddBenefitListener<T>(Action<T> listener) where T : IOfferBenefit;

        void RemoveBenefitListener<T>(Action<T> listener) where T : IOfferBenefit;

        bool HasBenefit<T>() where T : IOfferBenefit;

        T GetBenefit<T>() where T : IOfferBenefit;

        Task AddBenefitAsync<T>(T benefit) where T : IOfferBenefit;

        void RemoveBenefit<T>() where T : IOfferBenefit;
    }
}
