/*
 * Rule resource that keeps parameter type codes, boxed parameter values and comparer codes in
 * separate arrays.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3;

public class ParameterRuleResource : RuleResource
{
	public UnsafeArray<int> ParameterTypes;

	public object[] Parameters;

	public UnsafeArray<int> Comparers;
}
