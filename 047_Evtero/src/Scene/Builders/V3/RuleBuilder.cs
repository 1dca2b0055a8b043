/*
 * Builds rules in the order of ruleIndices, each by the builder at its RuleType. Composite rules
 * find their children as backward offsets from the current position in the shared RuleArray, so
 * every child must be built earlier in the list. Parameter and signal rules pick a generic builder
 * by parameter type code.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Resource.Scene.V3;
using Evtero.Rules;
using Evtero.Utils;

namespace Evtero.Scene.Builders.V3
{
    /// <summary>
    /// Rules built so far, and the position of the one being built, from which composite builders
    /// subtract child offsets.
    /// </summary>
    public class RuleArray
    {
        public IRule[] Rules;
        public int CurrentIndex;
    }

    public static class RuleBuilder
    {
        private static Func<object, IRule>[] CreateParameterRuleBuildFunctions()
        {
            // Only codes 0, 1 and 7 are filled; any other code up to 14 hits a null delegate and
            // throws NullReferenceException on invoke.
            var funcs = new Func<object, IRule>[15];
            funcs[0] = BuildParamerRuleT<bool>;
            funcs[1] = BuildParamerRuleT<int>;
            funcs[7] = BuildParamerRuleT<string>;

            return funcs;
        }

        private static Func<object, IRule>[] CreateSignalRuleBuildFunctions()
        {
            var funcs = new Func<object, IRule>[15];
            funcs[0] = BuildSignalRuleT<bool>;
            funcs[1] = BuildSignalRuleT<int>;
            funcs[7] = BuildSignalRuleT<string>;

            return funcs;
        }

        private static Func<RuleResource, RuleArray, IRule>[] CreateRuleBuildFunctions()
        {
            // Position is the RuleType: 0 signal, 1 parameter, 2 all, 3 switch-on.
            return new Func<RuleResource, RuleArray, IRule>[]
            {
                BuildSignalRule,
                BuildParameterRule,
                BuildAllRule,
                BuildSwitchOnRule
            };
        }

        private static readonly Func<object, IRule>[] ParameterRuleBuildFunc = CreateParameterRuleBuildFunctions();
        private static readonly Func<object, IRule>[] SignalRuleBuildFunc = CreateSignalRuleBuildFunctions();
        private static readonly Func<RuleResource, RuleArray, IRule>[] RuleBuildFunctions = CreateRuleBuildFunctions();

        private static IRule BuildParamerRuleT<T>(object param)
        {
            // The cast unboxes, so the stored object must be exactly T, such as a boxed int for
            // code 1, or InvalidCastException follows.
            return new ParameterRule<T>((T) param);
        }

        private static IRule BuildSignalRuleT<T>(object param)
        {
            return new SignalRule<T>((T) param);
        }

        private static IRule BuildParameterRule(RuleResource resource, RuleArray array)
        {
            var parameterResource = Unsafe.As<ParameterRuleResource>(resource);
            // Exactly one parameter is accepted; none or several both throw.
            if (parameterResource.ParameterTypes.Length == 1)
            {
                return ParameterRuleBuildFunc[parameterResource.ParameterTypes[0]](
                    ((object[]) parameterResource.Parameters)[0]);
            }

            throw new ArgumentException("Parameter rule without parameters");
        }

        private static IRule BuildSignalRule(RuleResource resource, RuleArray array)
        {
            var parameterResource = Unsafe.As<ParameterRuleResource>(resource);
            // With parameters, only the first type and value are used.
            if (parameterResource.ParameterTypes.Length == 0)
            {
                return new SignalRule();
            }

            return SignalRuleBuildFunc[parameterResource.ParameterTypes[0]](
                ((object[]) parameterResource.Parameters)[0]);
        }

        private static IRule BuildAllRule(RuleResource resource, RuleArray array)
        {
            var allRuleResource = Unsafe.As<AllRuleResource>(resource);
            var allRule = new IRule[allRuleResource.Children.Length];
            for (int i = 0; i < allRule.Length; i++)
            {
                // Example: CurrentIndex 5 with Children [1, 3] takes rules 4 and 2; an offset of 0
                // would read this rule's own, still null, slot.
                allRule[i] = array.Rules[array.CurrentIndex - allRuleResource.Children[i]];
            }

            return new AllRule(allRule);
        }

        private static IRule BuildSwitchOnRule(RuleResource resource, RuleArray array)
        {
            var switchResource = Unsafe.As<SwitchRuleResource>(resource);
            return new SwitchOnRule(array.Rules[array.CurrentIndex - switchResource.Children]);
        }

        public static RuleBuilderResult BuildRules(UnsafeArray<int> ruleIndices, RuleResource[] ruleResources)
        {
            var result = new RuleBuilderResult();
            // Null or empty resources leave Rules unset, even when ruleIndices is not empty.
            if (ruleResources != null && ruleResources.Length != 0)
            {
                var ruleArray = new RuleArray()
                {
                    Rules = new IRule[ruleIndices.Length]
                };

                for (int i = 0; i < ruleIndices.Length; i++)
                {
                    ref RuleResource currentResource = ref ruleResources[ruleIndices[i]];
                    // Must be set before the builder runs, since composite builders read it.
                    ruleArray.CurrentIndex = i;
                    ruleArray.Rules[i] = RuleBuildFunctions[currentResource.RuleType](currentResource, ruleArray);
                }

                result.Rules = ruleArray.Rules;
            }

            return result;
        }
    }
}
