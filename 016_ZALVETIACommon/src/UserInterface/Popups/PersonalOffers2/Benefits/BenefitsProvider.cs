/*
 * Holds at most one offer benefit per type and notifies subscribers when a benefit is added,
 * replaced or removed. Benefits and listener lists are both keyed by the generic type argument,
 * not by the runtime type of the object. A benefit stored as ChestOfferBenefit therefore reaches
 * only listeners registered for ChestOfferBenefit. A listener that subscribes after a benefit is
 * stored receives it at once. Removal notifies listeners with default(T), so they must accept
 * null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;
using ZALVETIA.Common.Model.BoostMode.Model;
using ZALVETIA.Common.UserInterface.BoostMode.Indicator;
using Evtero;
using Slots.Common.Helpers;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class BenefitsProvider : IBenefitsProvider, IDisposable
    {
        /// <summary>
        /// Each value is a List&lt;Action&lt;T&gt;&gt; created for its key type T, held as a
        /// non-generic IList so that one dictionary can mix listener types.
        /// </summary>
        private readonly IDictionary<Type, System.Collections.IList> _benefitListeners = new Dictionary<Type, System.Collections.IList>();
        private readonly IDictionary<Type, IOfferBenefit> _benefits = new Dictionary<Type, IOfferBenefit>();
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1,1);

        #region IBenefitsProvider implementation

        /// <summary>
        /// Adds a listener for a specific offer benefit type.
        /// </summary>
        public void AddBenefitListener<T>(Action<T> listener) where T : IOfferBenefit
        {
            var type = typeof(T);

            if (!_benefitListeners.ContainsKey(type))
            {
                _benefitListeners.Add(type, new List<Action<T>>());
            }

            // A listener added twice is called twice per notification, and each
            // RemoveBenefitListener call removes only one copy.
            _benefitListeners[type].Add(listener);

            if (_benefits.ContainsKey(typeof(T)))
            {
                // If the benefit already exists, invoke the listener immediately
                var benefit = _benefits[typeof(T)];
                if (benefit != null)
                {
                    listener.Invoke((T)benefit);
                }
            }
        }

        /// <summary>
        /// Removes a listener for a specific offer benefit type.
        /// </summary>
        public void RemoveBenefitListener<T>(Action<T> listener) where T : IOfferBenefit
        {
            var type = typeof(T);

            if (_benefitListeners.ContainsKey(type))
            {
                _benefitListeners[type].Remove(listener);
            }
        }

        /// <summary>
        /// Checks if a specific offer benefit type exists.
        /// </summary>
        public bool HasBenefit<T>() where T : IOfferBenefit
        {
            return _benefits.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Gets a specific offer benefit type.
        /// </summary>
        public T GetBenefit<T>() where T : IOfferBenefit
        {
            var type = typeof(T);

            if (_benefits.ContainsKey(type))
            {
                return (T)_benefits[type];
            }

            // An absent benefit gives default(T), which is null for class types, so callers should
            // check HasBenefit or test the result for null.
            return default(T);
        }

        /// <summary>
        /// Adds or updates an offer benefit.
        /// </summary>
        public async Task AddBenefitAsync<T>(T benefit) where T : IOfferBenefit
        {
            // A null benefit is ignored: nothing is stored and no listener runs.
            if (benefit == null)
            {
                return;
            }

            // Exceptions thrown by listeners here are caught and logged rather than passed to the
            // caller, unlike in RemoveBenefit.
            try
            {
                var benefitType = typeof(T);
                // Only the replace step runs under the lock, and listeners are called after it is
                // released.
                using (await _semaphoreSlim.LockWithTagAsync())
                {
                    if (_benefits.ContainsKey(benefitType))
                    {
                        _benefits.Remove(benefitType);
                    }

                    _benefits.Add(benefitType, benefit);
                }

                InvokeListeners(benefit);
            }
            catch (Exception e)
            {
                Evtero.Dev.Log.Error($"[BenefitsProvider] Exception in {nameof(AddBenefitAsync)}: {e}");
            }
        }

        /// <summary>
        /// Removes an offer benefit.
        /// </summary>
        public void RemoveBenefit<T>() where T : IOfferBenefit
        {
            var type = typeof(T);

            if (_benefits.ContainsKey(type))
            {
                _benefits.Remove(type);
                // Listeners hear of a removal only when a benefit was stored, so removing an
                // absent type does nothing.
                InvokeListeners(default(T));
            }
        }

        #endregion

        private void InvokeListeners<T>(T benefit) where T : IOfferBenefit
        {
            if (_benefitListeners.TryGetValue(typeof(T), out var list))
            {
                // For lists made by AddBenefitListener the cast succeeds, since the key type and
                // the element type are the same T.
                foreach (var listener in list)
                {
                    (listener as Action<T>)?.Invoke(benefit);
                }
            }
        }

        public void Dispose()
        {
            _semaphoreSlim.EnterAndDispose();
        }
    }
}
