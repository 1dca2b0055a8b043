
/*
 * Base rule resource that stores its kind as an int in RuleType.
 */
namespace Evtero.Resource.Scene.V3;

public class RuleResource
{
	public const int SignalRule = 0;

	public const int ParameterRule = 1;

	public const int AllRule = 2;

	public const int SwitchOnRule = 3;

	/// <summary>
	/// Counts the kinds 0 to 3, so it is one past the highest.
	/// </summary>
	public const int RuleTypesCount = 4;

	public int RuleType;
}
