namespace Evtero
{
	/// <summary>
	/// One stage of a game frame; Game runs its passes in a fixed order every frame.
	/// </summary>
	public abstract class AbstractPass
	{
		public abstract void Do(GameTime time);
	}
}
