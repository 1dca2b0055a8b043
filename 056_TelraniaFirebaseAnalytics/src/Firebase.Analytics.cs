/*
 * Declares the contract an analytics client implements: setting the user ID and user properties,
 * turning collection on or off, setting the session timeout, and logging events with no parameter,
 * one typed parameter or a bundle. EventParameterBundle gathers several named int, long, float,
 * double or string values into one dictionary, which the bundle overload of LogEvent receives.
 */
using System;
using System.Collections.Generic;

namespace Telrania.Firebase.Analytics
{
    public interface IFirebaseAnalyticsClient
    {
        void SetUserId(string userId);
        void SetUserProperty(string name, string property);
        void SetAnalyticsCollectionEnabled(bool isEnabled);
        void SetSessionTimeoutDuration(TimeSpan sessionDuration);

        void LogEvent(string name);
        void LogEvent(string name, string parameterName, int parameterValue);
        void LogEvent(string name, string parameterName, long parameterValue);
        void LogEvent(string name, string parameterName, float parameterValue);
        void LogEvent(string name, string parameterName, double parameterValue);
        void LogEvent(string name, string parameterName, string parameterValue);
        void LogEvent(string name, EventParameterBundle bundle);
    }

    public class EventParameterBundle
    {
        /// <summary>
        /// Returns the bundle's own dictionary typed as read-only, so parameters added later show
        /// through it.
        /// </summary>
        public IReadOnlyDictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        public void AddParameter(string name, int value)
        {
            // Dictionary.Add throws on a null name or a name already present, so each parameter
            // name appears once; values are boxed to object.
            _parameters.Add(name, value);
        }

        public void AddParameter(string name, long value)
        {
            _parameters.Add(name, value);
        }

        public void AddParameter(string name, float value)
        {
            _parameters.Add(name, value);
        }

        public void AddParameter(string name, double value)
        {
            _parameters.Add(name, value);
        }

        public void AddParameter(string name, string value)
        {
            _parameters.Add(name, value);
        }

        /// <summary>
        /// Protected, so subclasses can write entries directly without going through the typed
        /// AddParameter overloads.
        /// </summary>
        protected Dictionary<string, object> _parameters = new Dictionary<string, object>();
    }
}
