/*
 * Gives access to an IEntityCache through a single property.
 */
namespace ReelsEngine
{
	public interface IEntityCacheProvider
	{
		IEntityCache EntityCache { get; }
	}
}
