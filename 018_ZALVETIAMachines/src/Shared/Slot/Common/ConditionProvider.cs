using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>Holds a slot's conditions by key; a key registered again takes the new condition. It serves the core's
    /// conditions too (the generic game state machine's behaviours and the machines' condition registrars).</summary>
    public class ConditionProvider : IConditionProvider, Core.Conditions.IConditionProvider
    {
        private readonly Dictionary<string, object> _conditions = new Dictionary<string, object>();

        public void RegisterCondition(string key, IConditionBase condition)
        {
            _conditions[key] = condition;
        }

        void Core.Conditions.IConditionProvider.RegisterCondition(string key, Core.Conditions.IConditionBase condition)
        {
            _conditions[key] = condition;
        }

        /// <summary>Throws when no condition has the key, or the condition takes another argument.</summary>
        public ICondition<T> GetGenericCondition<T>(string key)
        {
            return (ICondition<T>)_conditions[key];
        }

        Core.Conditions.ICondition<T> Core.Conditions.IConditionProvider.GetGenericCondition<T>(string key)
        {
            return (Core.Conditions.ICondition<T>)_conditions[key];
        }

        /// <summary>Throws when no condition has the key, or it is of another type.</summary>
        public TCondition GetCondition<TCondition>(string key) where TCondition : IConditionBase
        {
            return (TCondition)_conditions[key];
        }

        TCondition Core.Conditions.IConditionProvider.GetCondition<TCondition>(string key)
        {
            return (TCondition)_conditions[key];
        }
    }
}
