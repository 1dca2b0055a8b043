namespace Evtero.Components
{
	/// <summary>
	/// Typed two-parameter call of a registered method.
	/// </summary>
	public interface IMethodHolder<in P1, in P2> : IMethodHolder
	{
		void Invoke(IReflectComponent instance, P1 param1, P2 param2);
	}
}
