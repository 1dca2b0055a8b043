/*
 * Rule resource that holds its children as int values in an UnsafeArray.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3;

public class AllRuleResource : RuleResource
{
	public UnsafeArray<int> Children;
}
