/*
 * Dispatches registration, connect, connect evaluation and account deletion to strategies
 * registered per authenticator type. Strategies are added through the Set methods, keyed by the
 * generic type argument, and looked up by the runtime type of the authenticator passed in, so the
 * setters must run before any dispatch. Each kind of strategy can be registered once per type. A
 * second registration raises InvalidOperationException, and a missing registration raises
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserService.Connect;
using UserService.Logout;

namespace UserService.Login.LoginOverRegistration.Registration
{
    public class RegistrationFacade : IRegistrationFacade
    {
        /// <summary>
        /// Keys are exact types. A strategy registered for an interface or base class does not
        /// match an authenticator of a derived class, because lookup uses GetType().
        /// </summary>
        private readonly IDictionary<Type, IRegistrationStrategy> _registrationStrategies = new Dictionary<Type, IRegistrationStrategy>();
        private readonly IDictionary<Type, IConnectStrategy> _connectStrategies = new Dictionary<Type, IConnectStrategy>();
        private readonly IDictionary<Type, IDeleteAccountStrategy> _deleteAccountStrategies = new Dictionary<Type, IDeleteAccountStrategy>();

        public Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // The strategy's task is returned without an await. A missing strategy therefore
            // throws synchronously during this call, while failures inside the strategy surface
            // when the caller awaits.
            return GetRegistrationStrategy(authenticator).RegisterAsync(authenticator, cancellationToken);
        }

        public Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return GetConnectStrategy(authenticator).ConnectAsync(authenticator, cancellationToken);
        }

        /// <summary>
        /// Connect and connect evaluation share one strategy per authenticator type.
        /// </summary>
        public Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return GetConnectStrategy(authenticator).EvaluateConnectAsync(authenticator, cancellationToken);
        }

        public Task DeleteAccountAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            return GetDeleteAccountStrategy(authenticator).DeleteAsync(authenticator, cancellationToken);
        }

        public void SetDeleteAccountStrategy<TAuthenticator>(IDeleteAccountStrategy strategy)
            where TAuthenticator : IAuthenticator
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key. That exception is
                // turned into InvalidOperationException, and the strategy registered first is
                // kept.
                _deleteAccountStrategies.Add(typeof(TAuthenticator), strategy);
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException($"Delete account strategy for authorization method {typeof(TAuthenticator)} has been already registered");
            }
        }

        public void SetRegistrationStrategy<TAuthenticator>(IRegistrationStrategy strategy) 
            where TAuthenticator : IAuthenticator
        {
            try
            {
                _registrationStrategies.Add(typeof(TAuthenticator), strategy);
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException($"Registration strategy for authorization method {typeof(TAuthenticator)} has been already registered");
            }
        }

        public void SetConnectStrategy<TAuthenticator>(IConnectStrategy strategy) 
            where TAuthenticator : IAuthenticator
        {
            try
            {
                _connectStrategies.Add(typeof(TAuthenticator), strategy);
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException($"Connect strategy for authorization method {typeof(TAuthenticator)} has been already registered");
            }
        }

        private IRegistrationStrategy GetRegistrationStrategy(IAuthenticator authenticator)
        {
            try
            {
                // The authenticator must not be null, since GetType() is called on it. A
                // KeyNotFoundException from the indexer becomes NotSupportedException, naming the
                // type.
                return _registrationStrategies[authenticator.GetType()];
            }
            catch (KeyNotFoundException)
            {
                throw new NotSupportedException($"Registration strategy for authorization method {authenticator.GetType()} not found");
            }
        }

        private IConnectStrategy GetConnectStrategy(IAuthenticator authenticator)
        {
            try
            {
                return _connectStrategies[authenticator.GetType()];
            }
            catch (KeyNotFoundException)
            {
                throw new NotSupportedException($"Connect strategy for authorization method {authenticator.GetType()} not found");
            }
        }

        private IDeleteAccountStrategy GetDeleteAccountStrategy(IAuthenticator authenticator)
        {
            try
            {
                return _deleteAccountStrategies[authenticator.GetType()];
            }
            catch (KeyNotFoundException)
            {
                throw new NotSupportedException($"Delete account strategy for authorization method {authenticator.GetType()} not found");
            }
        }
    }
}
