using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>Holds a slot's conditions by key; a key registered again takes the new condition.</summary>
    public class ConditionProvider : IConditionProvider
    {
        private readonly Dictionary<string, IConditionBase> _conditions = new Dictionary<string, IConditionBase>();

        public void RegisterCondition(string key, IConditionBase condition)
        {
            _conditions[key] = condition;
        }

        /// <summary>Throws when no condition has the key, or the condition takes another argument.</summary>
        public ICondition<T> GetGenericCondition<T>(string key)
        {
            return (ICondition<T>)_conditions[key];
        }

        /// <summary>Throws when no condition has the key, or it is of another type.</summary>
        public TCondition GetCondition<TCondition>(string key) where TCondition : IConditionBase
        {
            return (TCondition)_conditions[key];
        }
    }
}
