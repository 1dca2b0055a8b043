
/*
 * Rule resource whose Children is a single int, unlike the UnsafeArray in AllRuleResource.
 */
namespace Evtero.Resource.Scene.V3;

public class SwitchRuleResource : RuleResource
{
	public int Children;
}
